/*
 * Immutable result of a gas pseudo-time flowing-material-balance fit, holding the line's slope and
 * intercept, initial pseudopressure, contacted OGIP in MSCF, per-sample points and times.
 */
using System.Collections.Generic;

namespace Mimebex.Engineering.RTA;

public sealed class GasPseudoTimeFlowingMaterialBalanceFit
{
    public double Slope { get; }

    public double Intercept { get; }

    public double InitialPseudopressure { get; }

    public double ContactedOgipMscf { get; }

    public IReadOnlyList<GasPseudoTimeFlowingMaterialBalancePoint> Points { get; }

    public IReadOnlyList<PseudoTime> MaterialBalanceTime { get; }

    /// <summary>
    /// Internal only; stores each argument as given, keeping the list references rather than
    /// copies.
    /// </summary>
    internal GasPseudoTimeFlowingMaterialBalanceFit(
        double slope,
        double intercept,
        double initialPseudopressure,
        double contactedOgipMscf,
        IReadOnlyList<GasPseudoTimeFlowingMaterialBalancePoint> points,
        IReadOnlyList<PseudoTime> materialBalanceTime)
    {
        Slope = slope;
        Intercept = intercept;
        InitialPseudopressure = initialPseudopressure;
        ContactedOgipMscf = contactedOgipMscf;
        Points = points;
        MaterialBalanceTime = materialBalanceTime;
    }
}
