using Conditions;
using System;

namespace Mimebex.SCAL.WaterOil
{
    /// <summary>
    /// Honarpour empirical correlation for intermediate-wet carbonate. It needs only the end
    /// points. Its coefficients are fixed.
    /// </summary>
    public class HonarpourInterWetCarbRelPerm : BaseWaterOilRelPerm
    {

        public HonarpourInterWetCarbRelPerm(double Swi, double Sorw) : base(Swi, Sorw) { }

        /// <summary>
        /// Water relative permeability correlation for water-oil system for intermediate wet Carbonate reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krw(double Sw)
        {
            // The same admissible interval as the other models. The polynomial terms are only
            // evaluated between the end points.
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            // The fitted polynomial can go below 0 or above 1, so the result is clamped to [0, 1].
            return Math.Min(Math.Max(0.29986 * (Sw - Swi) / (1 - Swi) -
                0.32797 * Math.Pow(((Sw - Sorw) / (1 - Swi - Sorw)), 2) * (Sw - Swi) +
                0.413259 * Math.Pow(((Sw - Sorw) / (1 - Swi - Sorw)), 4), 0), 1);
        }

        /// <summary>
        /// Oil relative permeability correlation for water-oil system for intermediate wet Carbonate reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krow(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            // The result is 0 at Sw = 1 - Sorw because both factors vanish there. The 1.2624
            // coefficient can push the value past 1 near Swi, and the outer Min caps it.
            return Math.Min(Math.Max(1.2624 * (1 - Sw - Sorw) / (1 - Sorw) * Math.Pow((1 - Sw - Sorw) / (1 - Swi - Sorw), 2), 0), 1);
        }
    }
}
