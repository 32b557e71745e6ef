using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Thrown when a saturation-pressure solve at a temperature (the bubble- or dew-point
/// sweep in the envelope solver) finds no vapour–liquid boundary there, which is normal
/// away from the envelope's useful range in <b>two</b> distinct situations:
/// <list type="bullet">
///   <item><b>Supercritical.</b> The temperature is above the mixture's critical
///   temperature <c>Tc</c>. A saturation pressure is the <em>boundary</em> of a
///   vapour–liquid region; above <c>Tc</c> there is none — the feed is a dense, single-phase
///   supercritical fluid. Raised by the Stage-1 thermodynamic-predicate pre-check in
///   <c>BinaryMixture.ComputePt</c>.</item>
///   <item><b>Subcritical, no solvable edge.</b> The temperature is at or below the upper
///   cricondenbar. For the mixtures here the dense phase above the 2-phase region is a stable,
///   connected extension of the gas branch, so there is almost never a wall to find bisecting
///   for; the solver probes up to a <em>native</em> single-phase cap
///   (<c>BinaryMixture.ComputeRawFlashImpl.EdgeCap</c>) first at a fixed <c>T</c>, and only if
///   that fails scans <c>T</c> downward for the largest isotherm still reaching a 2-phase
///   state. Raised by the envelope's preference-less edge resolution
///   (<c>TwoPhaseEnvelope.Generator.ResolveEdge</c>) after that probe also fails.</item>
/// </list>
/// Both are terminal for the <em>envelope</em> layer; the single flash entry
/// (<c>BinaryMixture.FlashPT</c>) rescues either case <b>before</b> it throws, so no consumer
/// of the envelope ever sees this exception for a plain flash. <c>Supercritical</c> is distinct
/// from the generic <see cref="NoSaturationPressureException"/> so a genuine two-phase failure
/// — which must <em>not</em> fall back to a single-phase flash — still propagates.
/// </summary>
/// <param name="T">Temperature (K) at which no saturation pressure exists.</param>
/// <param name="CriticalTemperature">The mixture's critical temperature (K), if known.</param>
/// <param name="IsSupercritical">True for the supercritical case (cannot occur at or below Tc).</param>
public sealed class NoSaturationPressureException : ConvergenceException
{
    /// <summary>Temperature (K) at which no saturation pressure exists.</summary>
    public double T { get; }

    /// <summary>The mixture's critical temperature Tc (K), when known (may be absent for other mixture shapes).</summary>
    public double? CriticalTemperature { get; }

    /// <summary>True for the supercritical case; false for the subcritical no-edge case.</summary>
    public bool IsSupercritical { get; }

    /// <summary>The edge pressure (Pa) up to which the fluid reads two-phase, for the unresolved-edge case.</summary>
    public double? EdgePressure { get; }

    /// <summary>
    /// Shared by Supercritical and NoTwoPhase. EdgePressure is never set on this path, so it stays
    /// null.
    /// </summary>
    public NoSaturationPressureException(double t, double? criticalTemperature, bool isSupercritical)
        : base(Format(t, criticalTemperature, isSupercritical))
    {
        T = t;
        CriticalTemperature = criticalTemperature;
        IsSupercritical = isSupercritical;
    }

    /// <summary>
    /// Subcritical residual: the temperature is below Tc but its single-phase extension still reads
    /// two-phase up to the solver's edge pressure yet the edge solve did not converge there either.
    /// </summary>
    private NoSaturationPressureException(double t, double edgePressure)
        : base($"No saturation pressure resolved at {t} K: the fluid is two-phase up to {edgePressure} Pa, but neither " +
               "the bubble-point nor the dew-point solve converged on that edge.")
    {
        // Only EdgePressure is set here, so CriticalTemperature stays null and IsSupercritical
        // false. A non-null EdgePressure is the only property that separates this case from
        // NoTwoPhase called without a critical temperature.
        T = t;
        EdgePressure = edgePressure;
    }

    /// <summary>
    /// Unresolved-edge residual at <paramref name="edgePressure"/>: neither the bubble-point nor the
    /// dew-point solve converged on that edge.
    /// </summary>
    public static NoSaturationPressureException Unresolved(double t, double edgePressure)
    {
        return new NoSaturationPressureException(t, edgePressure);
    }

    /// <summary>
    /// Fail-hard residual for a temperature where there is no saturation pressure for the pure
    /// component either — used when a single-phase solve at <paramref name="t"/> is rejected and the
    /// flash cannot recover with a 2-phase globe. Subcritical message names the edge; the
    /// supercritical vs. below-critical distinction is covered by the <see cref="Supercritical"/> and
    /// <see cref="NoTwoPhase"/> factories.
    /// </summary>
    public static NoSaturationPressureException PureUnresolved(double t, double tc)
    {
        // A string third argument binds to the private message constructor, not the bool one.
        // IsSupercritical therefore stays false even though tc is always set, and Format is
        // bypassed.
        return new NoSaturationPressureException(t, tc,
            $"No saturation pressure resolved at {t} K: the pure component is below its critical temperature " +
            $"({tc} K), but its saturation pressure is below the solver's floor or its cubic has no saturation root here.");
    }

    /// <summary>
    /// Sets CriticalTemperature but leaves IsSupercritical false and EdgePressure null. The caller
    /// supplies the whole message.
    /// </summary>
    private NoSaturationPressureException(double t, double tc, string message)
        : base(message)
    {
        T = t;
        CriticalTemperature = tc;
    }

    /// <summary>Supercritical case: <paramref name="t"/> is above the mixture's critical temperature <paramref name="tc"/>.</summary>
    public static NoSaturationPressureException Supercritical(double t, double tc)
    {
        // The named bool argument selects the public constructor. Since tc is a non-nullable
        // double here, Format always takes the supercritical branch.
        return new NoSaturationPressureException(t, tc, isSupercritical: true);
    }

    /// <summary>Subcritical no-edge case: no saturation pressure found at a below-critical temperature (with its top edge resolvable).</summary>
    public static NoSaturationPressureException NoTwoPhase(double t, double? tc = null)
    {
        // With tc omitted, Format falls through to the message that names no critical temperature.
        return new NoSaturationPressureException(t, tc, isSupercritical: false);
    }

    private static string Format(double t, double? tc, bool isSupercritical)
    {
        // The supercritical wording needs both the flag and a known Tc. A supercritical flag with
        // a null Tc reaches the subcritical text below, and only a direct call to the public
        // constructor can produce that.
        if (isSupercritical && tc is { } critical)
        {
            return $"No saturation pressure at {t} K: the fluid is supercritical " +
                   $"(Tc = {critical} K). A saturation pressure is a vapour–liquid boundary; " +
                   "above the critical temperature there is none.";
        }

        // Subcritical: the feed is single-phase at this temperature.
        if (tc is { } crit)
        {
            return $"No saturation pressure at {t} K: the feed has no vapour–liquid region " +
                   $"at this temperature (above the cricondentherm). True critical temperature {crit} K.";
        }

        return $"No saturation pressure at {t} K: the feed has no vapour–liquid region " +
               "at this temperature (above the cricondentherm).";
    }
}
