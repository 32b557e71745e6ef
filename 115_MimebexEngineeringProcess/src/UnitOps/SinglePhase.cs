
namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Which single-phase reading a calorimetric stage can offer: the vapour's or
/// the liquid's, on the phase at hand.
/// </summary>
/// <remarks>
/// A stream that split is whichever phase it is: its one phase's reading, else
/// the larger phase's when the other is only a sliver.
/// </remarks>
internal static class SinglePhase
{
    /// <summary>
    /// A phase holding at most one part in a million of the flow counts as absent.
    /// </summary>
    private const double SliverFraction = 0.000001;

    // A vapour fraction within a sliver of whole or of nothing counts as one phase.
    internal static bool IsVapour(Thermodynamics.Models.PhaseEquilibrium equilibrium) =>
        equilibrium.PhaseCount == 1 && equilibrium.IsVapor
        || equilibrium.V >= 1 - SliverFraction;

    /// <summary>
    /// In the two-phase case this needs a vapour fraction above zero and at most a sliver. A
    /// two-phase result at exactly zero vapour does not count.
    /// </summary>
    internal static bool IsLiquid(Thermodynamics.Models.PhaseEquilibrium equilibrium) =>
        equilibrium.PhaseCount == 1 && equilibrium.IsLiquid
        || (equilibrium.PhaseCount == 2 && equilibrium.V > 0
            && equilibrium.V <= SliverFraction);

    internal static double? JouleThomson(Thermodynamics.Models.PhaseEquilibrium equilibrium)
    {
        // Null means no single phase answers.
        var state = Only(equilibrium);
        if (state is null)
        {
            return null;
        }
        // A non-finite reading is also reported as null, so callers handle a single "no reading"
        // case.
        var value = state.JouleThomson;
        return double.IsFinite(value) ? value : null;
    }

    internal static double? SpeedOfSound(Thermodynamics.Models.PhaseEquilibrium equilibrium)
    {
        var state = Only(equilibrium);
        if (state is null)
        {
            return null;
        }
        var value = state.SpeedOfSound;
        return double.IsFinite(value) ? value : null;
    }

    private static Thermodynamics.Models.State? Only(
        Thermodynamics.Models.PhaseEquilibrium equilibrium)
    {
        ArgumentNullException.ThrowIfNull(equilibrium);
        // With one phase, that phase answers whatever its flags say.
        if (equilibrium.PhaseCount == 1)
        {
            return equilibrium.Phases[0].State;
        }

        // Two phases count as one only when one of them is a sliver; then the
        // larger phase answers.
        return !IsVapour(equilibrium) && !IsLiquid(equilibrium)
            ? null
            : equilibrium.Phases.MaxBy(p => p.Fraction)!.State;
    }
}
