namespace Mimebex.Engineering.Orchestration.Nodal;

using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.SF.Choke;

/// <summary>
/// Finds what a curve pair says about the operating point once the choke is read into it, where
/// <see cref="OperatingPointSolver"/> stops at the rate.
/// </summary>
/// <remarks>
/// <para>
/// The flow regime is read off the pressure ratio across the choke — the downstream pressure over the
/// wellhead pressure at the operating point — against a critical pressure ratio, whatever the choke model
/// is. Without a downstream pressure no regime is named.
/// </para>
///
/// <para>
/// <see cref="ChokedOperatingPoint.IsValid"/> is false only when the choke model states critical flow and
/// the point was read as subcritical. It is not a judgment on the rate, and it is checked against no
/// measured well.
/// </para>
/// </remarks>
public static class ChokedOperatingPointSolver
{
    /// <summary>
    /// The downstream-to-upstream pressure ratio at which a choke flow turns critical, a nominal value
    /// rather than a choke-specific one.
    /// </summary>
    public const double DefaultCriticalPressureRatio = 0.55;

    /// <summary>
    /// The rate where the inflow curve and the lift curve cross, and the bottomhole and wellhead pressures
    /// at that point.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The crossing is the one <see cref="OperatingPointSolver"/> names as the operating point; when it
    /// names none, the result carries no point, only the crossings and the undefined sample count.
    /// </para>
    ///
    /// <para>
    /// The flow regime is read against <paramref name="downstreamPressure"/>, the line the flow discharges
    /// into; leave it out and the regime is <c>null</c>.
    /// </para>
    ///
    /// <para>
    /// Subject to the same limits as <see cref="OperatingPointSolver.Solve(IInflowCurve, ILiftCurve, int)" />.
    /// </para>
    /// </remarks>
    public static ChokedOperatingPointResult Solve(
        IInflowCurve inflow,
        ChokedLiftCurve lift,
        Pressure? downstreamPressure = null,
        int sampleCount = 201,
        double criticalPressureRatio = DefaultCriticalPressureRatio)
    {
        ArgumentNullException.ThrowIfNull(inflow);
        ArgumentNullException.ThrowIfNull(lift);

        // Both ends are excluded, so 0.0 and 1.0 throw; the default 0.55 lies inside.
        if (criticalPressureRatio <= 0.0 || criticalPressureRatio >= 1.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(criticalPressureRatio),
                criticalPressureRatio,
                "The critical pressure ratio is the ratio of the downstream pressure to the upstream pressure at which the flow turns critical, so it runs from zero to one. " +
                $"Got: {criticalPressureRatio}");
        }

        // sampleCount is not checked here; whatever limits OperatingPointSolver places on it
        // apply.
        var result = OperatingPointSolver.Solve(inflow, lift, sampleCount);
        if (result.OperatingPoint is null)
        {
            // With no stable crossing the choke is never read, and the downstream pressure is left
            // off the result.
            return new ChokedOperatingPointResult(null, result.Crossings, result.UndefinedSampleCount, null);
        }

        var crossing = result.OperatingPoint;
        // The wellhead pressure is read from the choke again at the crossing rate, because the
        // crossing's own pressure is the bottomhole one. For example, 180 psi downstream against a
        // 400 psi wellhead is a ratio of 0.45, set against the default 0.55.
        var wellheadPressure = lift.RequiredWellheadPressure(crossing.Rate);

        // The regime across the choke: the wellhead pressure at the crossing against the pressure
        // downstream of it.
        var flowRegime = downstreamPressure is null
            ? (ChokeFlowRegime?)null
            : ChokeFlowRegimeHelper.Determine(
                wellheadPressure.Psi,
                downstreamPressure.Psi,
                criticalPressureRatio);

        // A critical-flow choke model read at a subcritical point is used outside its regime.
        var isValid = lift.ChokeModel.FlowRegime != ChokeFlowRegime.Critical
            || flowRegime != ChokeFlowRegime.Subcritical;

        // The crossing's flowing pressure is the inlet pressure of the lift curve, so here it
        // becomes the bottomhole pressure.
        var operatingPoint = new ChokedOperatingPoint(
            crossing.Rate,
            bottomholePressure: crossing.FlowingPressure,
            wellheadPressure,
            flowRegime,
            isValid: isValid);

        // The crossings pass through whole, stable and unstable, as the unchoked solve found them.
        return new ChokedOperatingPointResult(operatingPoint, result.Crossings, result.UndefinedSampleCount, downstreamPressure);
    }
}
