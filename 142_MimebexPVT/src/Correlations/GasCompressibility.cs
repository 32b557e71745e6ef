using Mimebex.PVT.Measures;
using Mimebex.UnitsOfMeasure.Measures;
using static Conditions.Condition;

namespace Mimebex.PVT.Correlations
{
    public static class GasCompressibility
    {
        /// <summary>
        /// Computes Cg from the pseudo-reduced compressibility and the pseudo-critical pressure.
        /// </summary>
        public static Compressibility FromPseudo(GasPseudoReducedCompressibility Cr, Pressure Ppc)
        {
            // cg = cr/Ppc in 1/psi, so Ppc must be in psi; e.g. cr=0.5, Ppc=670 gives about 7.5e-4
            // 1/psi.
            var Cg = Compressibility.From1PerPsi(Cr.Dmnl / Ppc.Psi);

            return Cg;
        }

        /// <summary>
        /// Computes Cg by the Dranchuk-Abou-Kassem Method, may result in convergence failure.
        /// </summary>
        public static Compressibility FromGasSG(Pressure P, Temperature T, GasSpecificGravity SGgas)
        {
            // Sutton Ppc is used both to reduce P and to scale cr back, so the two must come from
            // the same correlation.
            var Ppc = GasPseudoCriticalPressure.BySutton(SGgas);
            var Tpc = GasPseudoCriticalTemperature.BySutton(SGgas);
            var Ppr = GasReducedPressure.Pr(P, Ppc);
            var Tpr = GasReducedTemperature.Tr(T, Tpc);
            // This call can throw when the z-factor iteration fails.
            var Cr = GasPseudoReducedCompressibility.Cr(Ppr, Tpr);

            var Cg = GasCompressibility.FromPseudo(Cr, Ppc);

            return Cg;
        }
    }
}
