namespace Mimebex.Engineering.PTA.FieldMatch;

/// <summary>One measured observation paired with the synthetic property the model calculated at the same time and on that
/// series' constraints — the unit a least-squares regression sums over.</summary>
/// <param name="Series">The enrolled name of the time series the measurement came from.</param>
/// <param name="Property">The synthetic property probed for it, for example <c>PressureResponse</c>.</param>
/// <param name="TimeHours">The time in hours from the start of the test. This is the matching key: a cumulative production
/// curve and a bottom-hole pressure measured a fraction of an hour apart have different indices but the same time, so an
/// index is the wrong thing to pair on.</param>
/// <param name="Measured">The value the field recorded, in the record's own unit.</param>
/// <param name="Calculated">The value the model produces, in <paramref name="Measured"/>'s unit — the two are compared
/// directly, so an implementation that reports a different unit must already have been converted before pairing.</param>
/// <param name="Weight">The weight the comparison gave the pairing.</param>
/// <remarks>
/// The derived quantities are computed where they are used rather than stored, so they can never disagree with the stored
/// values.
/// </remarks>
public readonly record struct Residual(
    string Series,
    string Property,
    double TimeHours,
    double Measured,
    double Calculated,
    double Weight)
{
    /// <summary>The calculated value less the measured one.</summary>
    public double Absolute => Calculated - Measured;

    /// <summary>The absolute residual relative to the measured value: <c>NaN</c> when the value is zero, because there is
    /// no relative error to give and a quotient there would read as an infinite one.</summary>
    public double Relative => Measured == 0d ? double.NaN : Absolute / Measured;
}

/// <summary>
/// A sorted view of the measured times, so a query finds its matches by binary search instead of comparing against every
/// measured time.
/// </summary>
/// <remarks>
/// The values matching a query form a contiguous run in sorted order. The run's bounds are found from the relative tolerance,
/// widened slightly, and every candidate in it is then rechecked with <see cref="Matches"/>, so widening the range never
/// admits a value the predicate rejects.
/// </remarks>
internal sealed class TimeMatchIndex
{
    /// <summary>
    /// With 64 or fewer times, Over and OverDeltaP return null and the caller scans linearly.
    /// </summary>
    internal const int ScanLimit = 64;

    /// <summary>
    /// Two times match when they differ by at most a millionth of the larger magnitude. For
    /// example, 100 h matches anything from 99.9999 h to 100.0001 h.
    /// </summary>
    private const double RelativeTolerance = 1e-06;
    /// <summary>
    /// This is 1 - RelativeTolerance. A time t below the query q matches when t &gt;= q × ratio,
    /// and a time above it matches when t &lt;= q / ratio.
    /// </summary>
    private const double ToleranceRatio = 0.999999;

    private readonly double[] _values;
    private readonly int[] _positions;
    private readonly int _count;

    private TimeMatchIndex(double[] values, int[] positions, int count)
    {
        // The positions are sorted along with their times, so each entry still points at its
        // record. Array.Sort is not stable, so equal times need not stay in record order.
        Array.Sort(values, positions, 0, count);

        // Of equal times only one entry is kept, holding the earliest position.
        int written = 0;
        for (int read = 0; read < count; read++)
        {
            // Equal times are adjacent after sorting. Taking the minimum restores record order
            // among them, which the sort does not keep.
            if (written > 0 && values[written - 1] == values[read])
                positions[written - 1] = Math.Min(positions[written - 1], positions[read]);
            else
            {
                values[written] = values[read];
                positions[written] = positions[read];
                written++;
            }
        }

        _values = values;
        _positions = positions;
        // Only the first _count entries are meaningful. Both arrays keep their full length, and
        // duplicates and NaNs leave stale values in the tail.
        _count = written;
    }

    /// <summary>An index over the times, or <see langword="null"/> for a count a linear scan is cheaper than this.</summary>
    public static TimeMatchIndex? Over(IReadOnlyList<double> times)
        => times.Count > ScanLimit ? Build(times) : null;

    /// <summary>As <see cref="Over"/>, but over only the observations that carry a Delta-P value.</summary>
    public static TimeMatchIndex? OverDeltaP(IReadOnlyList<PressureObservation> measured)
        => measured.Count > ScanLimit ? BuildDeltaP(measured) : null;

    internal static TimeMatchIndex? Build(IReadOnlyList<double> times)
    {
        var values = new double[times.Count];
        var positions = new int[times.Count];
        int count = 0;

        for (int i = 0; i < times.Count; i++)
        {
            // One infinite time discards the whole index, and the caller falls back to a linear
            // scan.
            if (!TryAdd(times[i], i, values, positions, ref count))
                return null;
        }
        return new TimeMatchIndex(values, positions, count);
    }

    internal static TimeMatchIndex? BuildDeltaP(IReadOnlyList<PressureObservation> measured)
    {
        var values = new double[measured.Count];
        var positions = new int[measured.Count];
        int count = 0;

        for (int i = 0; i < measured.Count; i++)
        {
            // Observations without a Delta-P are left out, but the stored position is still the
            // index into the full measured list.
            if (measured[i].DeltaP.HasValue && !TryAdd(measured[i].TimeHours, i, values, positions, ref count))
                return null;
        }

        return new TimeMatchIndex(values, positions, count);
    }

    private static bool TryAdd(double time, int position, double[] values, int[] positions, ref int count)
    {
        // An infinite time cannot be placed in a sorted run, so no index is built and the caller scans instead; a NaN has
        // no order and matches nothing, so it is skipped.
        if (double.IsInfinity(time))
            return false;
        if (double.IsNaN(time))
            return true;

        // Negative zero is stored as positive zero, so every zero time in the index holds the same
        // value.
        values[count] = time == 0d ? 0d : time;
        positions[count] = position;
        count++;
        return true;
    }

    /// <summary>The earliest position of an observation matching the query, or <c>-1</c>: the same position a linear scan in
    /// record order would return, so the two can never disagree on a duplicate time.</summary>
    public int Find(double query)
    {
        // A NaN query matches no time, so it returns -1 without searching.
        if (double.IsNaN(query) || !TryGetRange(query, out int first, out int last))
            return -1;

        int best = -1;
        for (int i = first; i <= last; i++)
        {
            // Positions inside the range are ordered by time, not by record, so the whole range is
            // searched for the smallest matching position.
            if (Matches(_values[i], query) && (best < 0 || _positions[i] < best))
                best = _positions[i];
        }
        return best;
    }

    /// <summary><see langword="true"/> when any of the time's matching observations has been accepted.</summary>
    public bool HasAcceptedMatch(double query, bool[] accepted)
    {
        if (double.IsNaN(query) || !TryGetRange(query, out int first, out int last))
            return false;

        for (int i = first; i <= last; i++)
        {
            // The accepted array is indexed by record position, so it must be at least as long as
            // the list the index was built over.
            if (accepted[_positions[i]] && Matches(_values[i], query))
                return true;
        }
        return false;
    }

    private bool TryGetRange(double query, out int first, out int last)
    {
        // An infinite query has no finite bounds, so every entry is a candidate and Matches
        // decides each one. An empty index yields no range.
        if (double.IsInfinity(query))
        {
            first = 0;
            last = _count - 1;
            return _count > 0;
        }

        double lowerValue, upperValue;
        if (query > 0d)
        {
            lowerValue = query * ToleranceRatio;
            upperValue = query / ToleranceRatio;
        }
        else if (query < 0d)
        {
            // For a negative query, multiplying by the ratio moves toward zero, so the two bounds
            // swap roles.
            lowerValue = query / ToleranceRatio;
            upperValue = query * ToleranceRatio;
        }
        else
        {
            // Positive and negative zero compare equal, and share their index value.
            lowerValue = 0d;
            upperValue = 0d;
        }

        // Widen each bound by a small margin so rounding cannot exclude a value the predicate accepts.
        double squaredEpsilon = Math.Abs(query) * RelativeTolerance * RelativeTolerance;
        // For a 100 h query the margin is 100 × 1e-12 = 1e-10 h, far below the 1e-4 h tolerance,
        // so it absorbs only rounding. For a zero query it is zero.
        lowerValue -= squaredEpsilon;
        upperValue += squaredEpsilon;

        first = LowerBound(lowerValue);
        // UpperBound returns the first index past the value, so the last candidate is one before
        // it. If nothing lies in the range, first ends up greater than last.
        last = UpperBound(upperValue) - 1;
        return first <= last;
    }

    private int LowerBound(double value)
    {
        int left = 0, right = _count;
        while (left < right)
        {
            // This form avoids the overflow that left + right could reach.
            int mid = left + ((right - left) >> 1);
            // This finds the first entry not below the value, while UpperBound finds the first
            // entry above it.
            if (_values[mid] < value)
                left = mid + 1;
            else
                right = mid;
        }
        return left;
    }

    private int UpperBound(double value)
    {
        int left = 0, right = _count;
        while (left < right)
        {
            int mid = left + ((right - left) >> 1);
            if (_values[mid] <= value)
                left = mid + 1;
            else
                right = mid;
        }
        return left;
    }

    private static bool Matches(double time, double query)
    {
        // The same tolerance the linear scan applies, in terms of absolute differences so that the sorted bucket is exactly
        // the set of values it accepts.
        double magnitude = Math.Max(Math.Abs(time), Math.Abs(query));
        // For example, time 100 and query 100.00005 differ by 5e-5, which is within 1e-6 ×
        // 100.00005, so they match.
        return magnitude == 0d || Math.Abs(time - query) <= RelativeTolerance * magnitude;
    }
}
