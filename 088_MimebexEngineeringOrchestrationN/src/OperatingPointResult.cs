namespace Mimebex.Engineering.Orchestration.Nodal;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Every crossing of the two curves, with how many rates the curves could not be evaluated at —
/// the result of <see cref="OperatingPointSolver"/>.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Crossings"/> holds every crossing found, stable and unstable, in the order found. The
/// operating point is the last stable one; the unstable ones are available through
/// <see cref="UnstableCrossings"/>.
/// </para>
/// </remarks>
public sealed record OperatingPointResult
{
    public OperatingPointResult(
        IReadOnlyList<CurveCrossing> crossings,
        int undefinedSampleCount = 0)
    {
        ArgumentNullException.ThrowIfNull(crossings);
        // A negative count throws; zero is the default.
        ArgumentOutOfRangeException.ThrowIfNegative(undefinedSampleCount);

        this.Crossings = crossings;
        this.UndefinedSampleCount = undefinedSampleCount;
    }

    public int UndefinedSampleCount { get; }

    public IReadOnlyList<CurveCrossing> Crossings { get; }

    /// <summary>The last stable crossing, or <c>null</c> when none was found — the operating point.</summary>
    public CurveCrossing? OperatingPoint => this.Crossings.LastOrDefault(static crossing => crossing.IsStable);

    /// <summary>
    /// Recomputed on every read by scanning the list. False when there are no crossings or none is
    /// stable.
    /// </summary>
    public bool HasOperatingPoint => this.OperatingPoint is not null;

    /// <summary>
    /// A new list is built on every read, so changes to it never reach Crossings.
    /// </summary>
    public IReadOnlyList<CurveCrossing> UnstableCrossings => this.Crossings.Where(static crossing => !crossing.IsStable).ToList();
}
