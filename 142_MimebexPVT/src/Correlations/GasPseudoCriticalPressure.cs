using Mimebex.PVT.Measures;
using Mimebex.UnitsOfMeasure.Measures;
using static Conditions.Condition;

namespace Mimebex.PVT.Correlations
{
    public static class GasPseudoCriticalPressure
    {
        /// <summary>
        /// Determine Critical PRessure as a function of only specific gravity (SGgas) for naturally occurring gas (no other gases considered).
        /// </summary>
        public static Pressure BySutton(GasSpecificGravity SGgas)
        {
            Requires(SGgas.Dmnl, nameof(SGgas)).IsGreaterThan(0);

            // Sutton's quadratic; e.g. SGg=0.7 gives 756.8 - 91.7 - 1.76 ≈ 663.3 psi.
            var criticalPressureInPsi = 756.8 - 131.0 * SGgas.Dmnl - 3.6 * SGgas.Dmnl * SGgas.Dmnl;

            // Large gravities make the quadratic negative, and such results fail here.
            Ensures(criticalPressureInPsi, "result").IsGreaterThan(0);

            return Pressure.FromPsi(criticalPressureInPsi);
        }

        /// <summary>
        /// Determine Critical PRessure as a function of only specific gravity (SGgas) for naturally occurring gas (no other gases considered).
        /// </summary>
        public static Pressure ByStanding(GasSpecificGravity SGgas)
        {
            Requires(SGgas.Dmnl, nameof(SGgas)).IsGreaterThan(0);

            double criticalPressureInPsi;

            // Branch boundary: 0.75 itself uses the second curve.
            if (SGgas.Dmnl < 0.75)
            {
                criticalPressureInPsi = (677.0 + 15.0 * SGgas.Dmnl - 37.5 * SGgas.Dmnl * SGgas.Dmnl);
            }
            else
            {
                criticalPressureInPsi = (706.0 - 51.7 * SGgas.Dmnl - 11.1 * SGgas.Dmnl * SGgas.Dmnl);
            }

            Ensures(criticalPressureInPsi, "result").IsGreaterThan(0);

            return Pressure.FromPsi(criticalPressureInPsi);
        }
    }
}
