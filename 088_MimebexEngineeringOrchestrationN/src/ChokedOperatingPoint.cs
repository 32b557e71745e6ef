namespace Mimebex.Engineering.Orchestration.Nodal;

using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.SF.Choke;

/// <summary>
/// A place where the inflow and the lift meet — the rate, the bottomhole pressure the well holds, and
/// the wellhead pressure the choke requires at that rate.
///
/// <para>
/// <see cref="FlowRegime"/> is read off the pressure ratio across the choke, the downstream pressure
/// over the wellhead pressure, against a critical pressure ratio; it is <c>null</c> when no downstream
/// pressure was given.
/// </para>
///
/// <para>
/// <see cref="IsValid"/> is false when the choke model states critical flow and the point was read as
/// subcritical, so that the model is used outside its regime.
/// </para>
///
/// Nothing here solves anything. It carries what was found on the two curves.
/// </summary>
public sealed record ChokedOperatingPoint
{
    /// <summary>
    /// Nothing is checked here. The solver supplies values already found on the curves.
    /// </summary>
    public ChokedOperatingPoint(
        FlowRate rate,
        Pressure bottomholePressure,
        Pressure wellheadPressure,
        ChokeFlowRegime? flowRegime,
        bool isValid)
    {
        this.Rate = rate;
        this.BottomholePressure = bottomholePressure;
        this.WellheadPressure = wellheadPressure;
        this.FlowRegime = flowRegime;
        this.IsValid = isValid;
    }

    public FlowRate Rate { get; }

    public Pressure BottomholePressure { get; }

    public Pressure WellheadPressure { get; }

    /// <summary>
    /// Null when the solve was given no downstream pressure.
    /// </summary>
    public ChokeFlowRegime? FlowRegime { get; }

    /// <summary>
    /// True whenever FlowRegime is null, since then no regime was read to conflict with the
    /// model's.
    /// </summary>
    public bool IsValid { get; }
}
