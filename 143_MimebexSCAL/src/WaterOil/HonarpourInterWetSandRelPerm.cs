using Conditions;
using System;

namespace Mimebex.SCAL.WaterOil
{
    /// <summary>
    /// Honarpour correlation for intermediate-wet sandstone. Porosity enters linearly in both
    /// curves.
    /// </summary>
    public class HonarpourInterWetSandRelPerm : BaseWaterOilRelPerm
    {

        private double Porosity { get; }

        public HonarpourInterWetSandRelPerm(double Swi, double Sorw, double porosity) : base(Swi, Sorw)
        {
            // Porosity is a fraction from 0 to 1, not a percentage.
            Condition.Requires(porosity, nameof(porosity)).IsInRange(0, 1);
            Porosity = porosity;
        }

        /// <summary>
        /// Water relative permeability correlation for water-oil system for intermediate wet Sandstone reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krw(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            // The porosity term is subtracted, so high porosity lowers krw. The lower clamp keeps
            // the result from going negative.
            return Math.Min(Math.Max(1.5814 * Math.Pow((Sw - Swi) / (1 - Swi), 1.91) -
                0.58617 * (Sw - Sorw) * (Sw - Swi) / (1 - Swi - Sorw) -
                1.2584 * Porosity * (1 - Swi) * (Sw - Swi), 0), 1);
        }

        /// <summary>
        /// Oil relative permeability correlation for water-oil system for intermediate wet Sandstone reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krow(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            // The porosity term stays positive over the mobile range because 1 - Sw - Sorw >= 0.
            // It is 0 at Sw = 1 - Sorw. The result is capped at 1.
            return Math.Min(Math.Max(0.76067 * Math.Pow((((1 - Sw) / (1 - Swi)) - Sorw) / (1 - Sorw), 1.8) *
                Math.Pow((1 - Sw - Sorw) / (1 - Swi - Sorw), 2) + 2.6318 * Porosity * (1 - Sorw) * (1 - Sw - Sorw), 0), 1);
        }
    }
}
