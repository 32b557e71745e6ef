using Conditions;
using System;

namespace Mimebex.SCAL.WaterOil
{
    /// <summary>
    /// Strong water-wet carbonate correlation. Swc is used only in Krw.
    /// </summary>
    public class IbrKoedStrongWaterWetCarbRelPerm : BaseWaterOilRelPerm
    {
        private double Swc { get; }

        public IbrKoedStrongWaterWetCarbRelPerm(double Swi, double Sorw, double Swc) : base(Swi, Sorw)
        {
            // Swc lies between 0 and Swi.
            Condition.Requires(Swc, nameof(Swc)).IsInRange(0, Swi);
            this.Swc = Swc;
        }

        /// <summary>
        /// Oil relative permeability correlation for water-oil system for strong water wet Carbonate reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krow(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            double sw = (Sw - Swi) / (1 - Swi - Sorw);
            // At sw = 1 the value is about 0.0087, so krow stays slightly above 0 at 1 - Sorw.
            return Math.Min(Math.Max(1 - 0.7233267 * sw - 1.7720584 * Math.Pow(sw, 2) + 1.50407908 * Math.Pow(sw, 3), 0), 1);
        }

        /// <summary>
        /// Water relative permeability correlation for water-oil system for strong water wet Carbonate reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krw(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            double sw = (Sw - Swi) / (1 - Swi - Sorw);
            // The -0.0324527 * sw term makes krw slightly negative for small sw when Sorw is low.
            // The lower clamp turns such values into 0.
            return Math.Min(Math.Max(0.28483482 * Sorw * sw - 0.0324527 * sw + 0.071113168 * Math.Pow(sw, 1.5) -
                2.2461759 * Swc * Math.Pow(Sorw, 1.7) * Math.Pow(sw, 2), 0), 1);
        }
    }
}
