using Conditions;
using System;

namespace Mimebex.SCAL.WaterOil
{
    /// <summary>
    /// Oil-wet sandstone cubic. It uses only the end points.
    /// </summary>
    public class IbrKoedOilWetSandRelPerm : BaseWaterOilRelPerm
    {
        public IbrKoedOilWetSandRelPerm(double Swi, double Sorw) : base(Swi, Sorw) { }

        /// <summary>
        /// Oil relative permeability correlation for water-oil system for oil wet Sandstone reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krow(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            double sw = (Sw - Swi) / (1 - Swi - Sorw);
            // The result is 1 at sw = 0. At sw = 1 it gives about -0.0003, which clamps to 0.
            return Math.Min(Math.Max(1 - 3.254725 * sw + 3.8176666 * Math.Pow(sw, 2)
                - 1.563216 * Math.Pow(sw, 3), 0), 1);
        }

        /// <summary>
        /// Water relative permeability correlation for water-oil system for oil wet Sandstone reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krw(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            double sw = (Sw - Swi) / (1 - Swi - Sorw);
            // At sw = 1 the value is about 0.68.
            return Math.Min(Math.Max(0.3643225 * sw - 0.7458182 *
                Math.Pow(sw, 2) + 1.06090802 * Math.Pow(sw, 3), 0), 1);
        }
    }
}
