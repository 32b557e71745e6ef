/*
 * Picks out the condensed phase of a flash result, and tests whether vapour and a condensed phase
 * are both present.
 */
using Mimebex.Engineering.Thermodynamics;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.UnitOps
{
    internal static class PhaseRoles
    {
        /// <summary>
        /// Skips phases whose fraction is not positive and returns the first liquid at once.
        /// Otherwise it returns the last solid seen, or null when neither is present.
        /// </summary>
        internal static EquilibriumPhase? Condensed(PhaseEquilibrium equilibrium)
        {
            EquilibriumPhase? liquid = null;
            foreach (EquilibriumPhase phase in equilibrium.Phases)
            {
                if (phase.Fraction <= 0)
                    continue;
                if (phase.Kind == PhaseKind.Liquid)
                    return phase;
                if (phase.Kind == PhaseKind.Solid)
                    liquid = phase;
            }
            return liquid;
        }

        internal static State? CondensedState(PhaseEquilibrium equilibrium) => Condensed(equilibrium)?.State;

        /// <summary>
        /// True only when the vapour fraction V lies strictly between 0 and 1 (NaN fails) and a
        /// liquid or solid phase has a positive fraction.
        /// </summary>
        internal static bool HasVapourAndCondensed(PhaseEquilibrium equilibrium)
        {
            if (!(equilibrium.V > 0) || !(equilibrium.V < 1))
                return false;
            return Condensed(equilibrium) is not null;
        }
    }
}
