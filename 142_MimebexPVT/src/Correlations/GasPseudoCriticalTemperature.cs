using Mimebex.PVT.Measures;
using Mimebex.UnitsOfMeasure.Measures;
using static Conditions.Condition;

namespace Mimebex.PVT.Correlations
{
    public static class GasPseudoCriticalTemperature
    {
        /// <summary>
        /// Determine Critical Temperature as a function of only specific gravity (SGgas) for naturally occurring gas (no other gases considered).
        /// </summary>
        public static Temperature BySutton(GasSpecificGravity SGgas)
        {
            Requires(SGgas.Dmnl, nameof(SGgas)).IsGreaterThan(0);

            // Sutton's quadratic; e.g. SGg=0.7 gives 169.2 + 244.65 - 36.26 ≈ 377.6 degrees
            // Rankine.
            var criticalTemperatureInDegR = 169.2 + 349.5 * SGgas.Dmnl - 74.0 * SGgas.Dmnl * SGgas.Dmnl;

            Ensures(criticalTemperatureInDegR, "result").IsGreaterThan(0);

            return Temperature.FromDegR(criticalTemperatureInDegR);
        }

        /// <summary>
        /// Determine Critical Temperature as a function of only specific gravity (SGgas) for naturally occurring gas (no other gases considered).
        /// </summary>
        public static Temperature ByStanding(GasSpecificGravity SGgas)
        {
            Requires(SGgas.Dmnl, nameof(SGgas)).IsGreaterThan(0);

            double criticalTemperatureInDegR;

            // Same 0.75 split as the Standing critical pressure; the two must stay consistent.
            if (SGgas.Dmnl < 0.75)
            {
                criticalTemperatureInDegR = (168.0 + 325.0 * SGgas.Dmnl - 12.5 * SGgas.Dmnl * SGgas.Dmnl);
            }
            else
            {
                criticalTemperatureInDegR = (187.0 + 330.0 * SGgas.Dmnl - 71.5 * SGgas.Dmnl * SGgas.Dmnl);
            }

            Ensures(criticalTemperatureInDegR, "result").IsGreaterThan(0);

            return Temperature.FromDegR(criticalTemperatureInDegR);
        }
    }
}
