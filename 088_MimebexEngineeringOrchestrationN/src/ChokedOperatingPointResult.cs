namespace Mimebex.Engineering.Orchestration.Nodal;

using System.Collections.Generic;
using Mimebex.Engineering.Core.Measures;

/// <summary>
/// The operating point of a well on a fixed choke, with the crossings it was read off.
///
/// <para>
/// The point is carried as well as the rate because the well is not read by the rate alone: the bottomhole
/// pressure it holds is what the reservoir gave up to make it, and the wellhead pressure is what the choke
/// requires, against any backpressure on the other side of it.
/// </para>
///
/// Time-independent, for the same reason the curves that make it are.
/// </summary>
public sealed record ChokedOperatingPointResult
{
    /// <summary>
    /// The defaults give a result with no undefined samples and no downstream pressure. The solver
    /// passes both explicitly.
    /// </summary>
    public ChokedOperatingPointResult(
        ChokedOperatingPoint? operatingPoint,
        IReadOnlyList<CurveCrossing> crossings,
        int undefinedSampleCount = 0,
        Pressure? downstreamPressure = null)
    {
        this.OperatingPoint = operatingPoint;
        // The list is held as given. The solver hands over the unchoked result's list, so both
        // results share one instance.
        this.Crossings = crossings;
        this.UndefinedSampleCount = undefinedSampleCount;
        // Also null when there is no operating point, because the solver then leaves off any
        // downstream pressure it was given.
        this.DownstreamPressure = downstreamPressure;
    }

    /// <summary>The well's operating point, or <c>null</c> when the curves have no stable crossing.</summary>
    public ChokedOperatingPoint? OperatingPoint { get; }

    /// <summary>
    /// Every sampled rate where the two curves crossed, the same as
    /// <see cref="OperatingPointResult.Crossings"/>.
    /// </summary>
    public IReadOnlyList<CurveCrossing> Crossings { get; }

    /// <summary>The samples the curves could not be evaluated at, the same as on the unchoked result.</summary>
    public int UndefinedSampleCount { get; }

    /// <summary>
    /// The pressure downstream of the choke the regime is read against, or <c>null</c> for a result built
    /// without one.
    /// </summary>
    public Pressure? DownstreamPressure { get; }

    /// <summary>True when there is an operating point.</summary>
    public bool HasOperatingPoint => OperatingPoint is not null;
}
