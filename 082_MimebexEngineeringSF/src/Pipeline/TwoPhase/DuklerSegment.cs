namespace Mimebex.Engineering.SF.Pipeline.TwoPhase;

/// <summary>
/// Dukler (1964) momentum-flux pressure-drop components for a two-phase pipe segment.
/// Procedure 4.4 §4.4.3 steps 7–8 (Eq 34).
/// </summary>
public static class DuklerSegment
{
    /// <summary>
    /// Must match DuklerCorrelation's Gc, or the friction and kinetic parts would use different
    /// unit bases.
    /// </summary>
    private const double Gc = 32.174;
    private const double PsfPerPsi = 144.0;

    /// <summary>
    /// Dukler momentum flux (momentum / time / area).
    /// Units are lbm/(ft·s²); only the difference is used by callers.
    /// </summary>
    /// <param name="gasDensity">Gas density (lb/ft³).</param>
    /// <param name="superficialGasVelocity">Superficial gas velocity (ft/s).</param>
    /// <param name="gasHoldup">Dimensionless gas holdup (1 − YL).</param>
    /// <param name="liquidDensity">Liquid density (lb/ft³).</param>
    /// <param name="superficialLiquidVelocity">Superficial liquid velocity (ft/s).</param>
    /// <param name="liquidHoldup">Dimensionless liquid holdup YL.</param>
    internal static double MomentumFlux(
        double gasDensity, double superficialGasVelocity, double gasHoldup,
        double liquidDensity, double superficialLiquidVelocity, double liquidHoldup)
    {
        // An absent phase has zero holdup. Its term is dropped to avoid dividing by zero.
        var gasTerm = gasHoldup > 0.0
            ? gasDensity * superficialGasVelocity * superficialGasVelocity / gasHoldup
            : 0.0;

        var liquidTerm = liquidHoldup > 0.0
            ? liquidDensity * superficialLiquidVelocity * superficialLiquidVelocity / liquidHoldup
            : 0.0;

        // Each term is rho * Vs² / holdup, that is, rho * Vs times the in-situ phase velocity.
        return gasTerm + liquidTerm;
    }

    /// <summary>
    /// Kinetic-energy (momentum flux) pressure drop across a single node.
    /// Procedure 4.4 §4.4.3 step 8a (Eq 34a).
    /// Units propagate through <see cref="MomentumFlux"/>; the divide by Gc
    /// converts to psf; the PsfPerPsi constant completes conversion to psi —
    /// same factor used by <see cref="DuklerCorrelation"/> gradient calculations.
    /// </summary>
    public static double KineticEnergyPressureDrop(DuklerFlowState upstream, DuklerFlowState downstream)
    {
        ArgumentNullException.ThrowIfNull(upstream);
        ArgumentNullException.ThrowIfNull(downstream);

        // Each end solves its own holdup by bisection, so this costs two full holdup solves.
        var fluxU = EndMomentumFlux(upstream);
        var fluxD = EndMomentumFlux(downstream);

        // Project engineering units: ft·lbm/(s²·ft²) ÷ Gc converts to psf.
        return (fluxD - fluxU) / Gc / PsfPerPsi;
    }

    /// <summary>
    /// Kinetic-energy gradient in psi/ft (total kinetic-energy drop ÷ segment length).
    /// Exposed for tests and diagnostics that need the per-ft gradient rather than absolute drop.
    /// </summary>
    public static double KineticEnergyGradient(
        DuklerFlowState upstream,
        DuklerFlowState downstream,
        double segmentLength)
    {
        if (!double.IsFinite(segmentLength) || segmentLength <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(segmentLength), "Segment length must be positive.");

        // This is the end-to-end drop spread evenly over the length; it does not depend on
        // conditions inside the segment.
        return KineticEnergyPressureDrop(upstream, downstream) / segmentLength;
    }

    /// <summary>
    /// Combined friction pressure drop (mean-state correlation) + kinetic-energy pressure drop
    /// across <paramref name="segmentLength"/> feet.
    /// Procedure 4.4 §4.4.3 steps 7–8.
    /// </summary>
    /// <param name="upstream">State at upstream end.</param>
    /// <param name="mean">State at mean (midpoint) conditions — drives the friction correlation.</param>
    /// <param name="downstream">State at downstream end.</param>
    /// <param name="segmentLength">Segment length (ft) — required for friction gradient.</param>
    public static DuklerSegmentPressureDrop PressureDrop(
        DuklerFlowState upstream,
        DuklerFlowState mean,
        DuklerFlowState downstream,
        double segmentLength)
    {
        ArgumentNullException.ThrowIfNull(upstream);
        ArgumentNullException.ThrowIfNull(mean);
        ArgumentNullException.ThrowIfNull(downstream);

        if (!double.IsFinite(segmentLength) || segmentLength <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(segmentLength), "Segment length must be positive.");

        // Inclination is forced to 0, so this gradient holds friction only and no hydrostatic
        // head.
        var frictionGradient = DuklerCorrelation.PressureGradient(
            mean.GasRate,
            mean.GasSpecificGravity,
            mean.LiquidRate,
            mean.PipeDiameter,
            mean.GasDensity,
            mean.LiquidDensity,
            mean.GasViscosity,
            mean.LiquidViscosity,
            inclination: 0.0);

        var frictionDrop = frictionGradient * segmentLength;
        // The kinetic part depends only on the end states, not on segment length.
        var kineticDrop = KineticEnergyPressureDrop(upstream, downstream);

        return new DuklerSegmentPressureDrop(frictionDrop, kineticDrop);
    }

    // -------------------------------------------------------------------------
    // Private helpers
    // -------------------------------------------------------------------------

    /// <summary>Momentum flux at a given state in engine engineering units (consistent).</summary>
    private static double EndMomentumFlux(DuklerFlowState state)
    {
        var (vsl, vsg) = TwoPhaseSuperficialVelocities.Of(
            state.GasRate, state.GasSpecificGravity, state.LiquidRate,
            state.PipeDiameter, state.GasDensity);

        var holdup = DuklerCorrelation.LiquidHoldup(
            state.GasRate, state.GasSpecificGravity, state.LiquidRate,
            state.PipeDiameter, state.GasDensity, state.LiquidDensity,
            state.GasViscosity, state.LiquidViscosity);

        return MomentumFlux(
            gasDensity: state.GasDensity, superficialGasVelocity: vsg, gasHoldup: 1.0 - holdup,
            liquidDensity: state.LiquidDensity, superficialLiquidVelocity: vsl, liquidHoldup: holdup);
    }
}
