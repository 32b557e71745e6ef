using Conditions;
using System;

namespace Mimebex.SCAL.WaterOil
{
    /// <summary>
    /// Ibrahim-Koederitz cubic for intermediate-wet sandstone. It uses only the end points.
    /// </summary>
    public class IbrKoedInterWetSandRelPerm : BaseWaterOilRelPerm
    {
        public IbrKoedInterWetSandRelPerm(double Swi, double Sorw) : base(Swi, Sorw) { }

        /// <summary>
        /// Oil relative permeability correlation for water-oil system for intermediate wet Sandstone reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krow(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            double sw = (Sw - Swi) / (1 - Swi - Sorw);
            // The result is 1 at sw = 0. At sw = 1 it gives about -0.0024, which the clamp turns
            // into 0.
            return Math.Min(Math.Max(1 - 2.985766 * sw + 3.1548084 * Math.Pow(sw, 2) - 1.171486 * Math.Pow(sw, 3), 0), 1);
        }

        /// <summary>
        /// Water relative permeability correlation for water-oil system for intermediate wet Sandstone reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krw(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            double sw = (Sw - Swi) / (1 - Swi - Sorw);
            // At sw = 1 the value is about 0.40.
            return Math.Min(Math.Max(0.2441795 * sw - 0.355058 * Math.Pow(sw, 2) + 0.5117625 * Math.Pow(sw, 3), 0), 1);
        }
    }
}
