namespace Mimebex.Engineering.PVT.Quality;

/// <summary>
/// The result of <c>CoatsPvtConsistency.CheckSaturatedTable</c>: one check per pressure interval,
/// plus the subset that fails (for quick triaging).
/// </summary>
public sealed class CoatsTableCheck
{
    /// <summary>
    /// Wraps the per-interval series and pre-computes the failing subset (every
    /// <see cref="CoatsIntervalCheck"/> whose checks do not all pass, in pressure order).
    /// </summary>
    internal CoatsTableCheck(IReadOnlyList<CoatsIntervalCheck> intervals)
    {
        Intervals = intervals;
        // Failures is computed once here, and All only reads its Count. Where keeps the input
        // order, so failing intervals stay in ascending pressure order.
        Failures = intervals.Where(i => !i.Checks.All).ToArray();
    }

    /// <summary>Per-interval results, node pair strictly ascending within <c>[pressure[i], pressure[i+1]]</c>.</summary>
    public IReadOnlyList<CoatsIntervalCheck> Intervals { get; }

    /// <summary>The <see cref="Intervals"/> that fail one or more checks — see <see cref="CoatsChecks.Failures"/> for which.</summary>
    public IReadOnlyList<CoatsIntervalCheck> Failures { get; }

    /// <summary>True when every interval passes all five checks.</summary>
    public bool All => Failures.Count == 0;
}
