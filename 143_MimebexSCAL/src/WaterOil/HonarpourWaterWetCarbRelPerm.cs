using Conditions;
using System;

namespace Mimebex.SCAL.WaterOil
{
    /// <summary>
    /// Honarpour correlation for water-wet carbonate. Krw depends on porosity and permeability,
    /// while Krow uses the same expression as the intermediate-wet carbonate model.
    /// </summary>
    public class HonarpourWaterWetCarbRelPerm : BaseWaterOilRelPerm
    {
        private double Porosity { get; }
        private double K { get; }

        public HonarpourWaterWetCarbRelPerm(double Swi, double Sorw, double porosity, double k) : base(Swi, Sorw)
        {
            Condition.Requires(porosity, nameof(porosity)).IsInRange(0, 1);
            // k must be strictly positive because Krw raises 1 / K to a power.
            Condition.Requires(k, nameof(k)).IsGreaterThan(0);

            Porosity = porosity;
            K = k;
        }

        /// <summary>
        /// Water relative permeability correlation for water-oil system for water wet Carbonate reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krw(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            // Both terms are proportional to Sw - Swi, so krw is 0 at Sw = Swi. The sign of the
            // bracket depends on porosity and K, so the clamp matters here.
            return Math.Min(Math.Max(0.0020525 * (Sw - Swi) / (Math.Pow(Porosity, 2.15)) -
                0.051371 * (Sw - Swi) * Math.Pow(1 / K, 0.43), 0), 1);
        }

        /// <summary>
        /// Oil relative permeability correlation for water-oil system for water wet Carbonate reservoirs
        /// </summary>
        /// <param name="Sw">Water saturation</param>
        public override double Krow(double Sw)
        {
            Condition.Requires(Sw, nameof(Sw)).IsInRange(Swi, 1 - Sorw);

            return Math.Min(Math.Max(1.2624 * (1 - Sw - Sorw) / (1 - Sorw) *
                Math.Pow((1 - Sw - Sorw) / (1 - Swi - Sorw), 2), 0), 1);
        }
    }
}
