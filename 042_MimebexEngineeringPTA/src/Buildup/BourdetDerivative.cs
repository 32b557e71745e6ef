namespace Mimebex.Engineering.PTA.Buildup;

/// <summary>
/// Every public entry point differentiates pressure on some abscissa x, with the smoothing window L
/// in x units. The first and last points never get a derivative, and skipped points leave no entry,
/// so results can hold fewer than n - 2 pairs.
/// </summary>
public static class BourdetDerivative
{
    public static (double Time, double Derivative)[] CalculateDrawdown(
        double[] times,
        double[] pressures,
        double smoothingL = 0.1)
    {
        if (times.Length != pressures.Length)
            throw new ArgumentException("Times and pressures arrays must have equal length");
        if (times.Length < 3)
            throw new ArgumentException("At least 3 data points are required");

        // x = ln t, so L is in natural-log units. L = 0.1 reaches about 10.5% either side in time
        // (e^0.1 ≈ 1.105). Non-positive times become -Inf and are never reported.
        var logTimes = times.Select(t => t > 0 ? Math.Log(t) : double.NegativeInfinity).ToArray();

        return CalculateDerivativeInternal(times, logTimes, pressures, smoothingL);
    }

    /// <summary>
    /// Differentiates on ln of the Agarwal equivalent time, and the returned Time is that
    /// equivalent time, not the shut-in time. A shut-in time of 0 maps to -Inf and is skipped; a
    /// negative one throws in AgarwalEquivalentTime.
    /// </summary>
    public static (double Time, double Derivative)[] CalculateBuildup(
        double tp,
        double[] shutInTimes,
        double[] pressures,
        double smoothingL = 0.1)
    {
        if (shutInTimes.Length != pressures.Length)
            throw new ArgumentException("Times and pressures arrays must have equal length");

        if (shutInTimes.Length < 3)
            throw new ArgumentException("At least 3 data points are required");

        var equivalentTimes = Buildup.AgarwalEquivalentTime(tp, shutInTimes);

        var logTimes = equivalentTimes.Select(t => t > 0 ? Math.Log(t) : double.NegativeInfinity).ToArray();

        return CalculateDerivativeInternal(equivalentTimes, logTimes, pressures, smoothingL);
    }

    public static (double Time, double Derivative)[] CalculateBuildupHorner(
        double tp,
        double[] shutInTimes,
        double[] pressures,
        double smoothingL = 0.1)
    {
        if (shutInTimes.Length != pressures.Length)
            throw new ArgumentException("Times and pressures arrays must have equal length");

        if (shutInTimes.Length < 3)
            throw new ArgumentException("At least 3 data points are required");

        // ln(tp·dt/(tp+dt)) is ln tp minus ln of the Horner ratio. For tp = 10, dt = 10 the ratio
        // is 2 and x = ln 5. For dt > 0 this is the same x as CalculateBuildup, but Time stays the
        // raw shut-in time and dt <= 0 gives -Inf instead of throwing.
        var dtValues = shutInTimes.Select(dt => dt <= 0 ? double.NegativeInfinity : Math.Log(tp * dt / (tp + dt))).ToArray();

        return CalculateDerivativeInternal(shutInTimes, dtValues, pressures, smoothingL);
    }

    /// <summary>
    /// Computes the Bourdet derivative on a caller-supplied abscissa — the
    /// diagnostic for models whose drawdown response is linear in a non-log
    /// transform of time rather than log10(t).
    /// </summary>
    /// <param name="abscissa">
    /// The abscissa values, pre-computed from the raw times by the chosen
    /// model's <c>DrawdownAbscissa</c>. Must be finite-valued and
    /// non-decreasing in observation (i.e. ascending-time) order — the
    /// linear-space common case (e.g. a hyperbolic-skin model whose abscissa
    /// is plain elapsed time) is trivially satisfied, which keeps the O(n)
    /// sliding-window fast path in play and avoids any O(n²) degradation.
    /// </param>
    /// <param name="pressures">Pressure (or pressure drop) at each point; same length as <paramref name="abscissa"/>.</param>
    /// <param name="smoothingL">Bourdet smoothing window in the abscissa's own units.</param>
    /// <returns>One <c>(Time, Derivative)</c> pair per interior data point; <c>Time</c> is the abscissa value of that point.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="abscissa"/> or <paramref name="pressures"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentException">The two arrays differ in length, fewer than three points are given, or <paramref name="abscissa"/> contains a non-finite value (NaN or ±Infinity).</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="smoothingL"/> is negative.</exception>
    public static (double Time, double Derivative)[] CalculateOnAbscissa(
        double[] abscissa,
        double[] pressures,
        double smoothingL = 0.1)
    {
        // Indices point into the input arrays, so each kept point reports its own abscissa value.
        var derivatives = CalculateDerivativeOnAbscissa(abscissa, pressures, smoothingL);
        var result = new (double Time, double Derivative)[derivatives.Length];
        for (var i = 0; i < derivatives.Length; i++)
            result[i] = (abscissa[derivatives[i].Index], derivatives[i].Derivative);
        return result;
    }

    /// <summary>
    /// Shared diagnostic body for every model whose drawdown response is
    /// linear in some caller-supplied abscissa.
    /// The Bourdet window test is a plain arithmetic difference on the
    /// abscissa values, so the derivative itself needs no special handling.
    /// </summary>
    /// <param name="abscissa">The abscissa values to difference on; must be finite-valued.</param>
    /// <param name="pressures">Pressure (or pressure drop) series; same length as <paramref name="abscissa"/>.</param>
    /// <param name="smoothingL">Bourdet smoothing window in the abscissa's own units.</param>
    /// <returns>One <c>(Index, Derivative)</c> pair per interior data point; <c>Index</c> is the index into the input arrays.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="abscissa"/> or <paramref name="pressures"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentException">Length mismatch, fewer than three points, or a non-finite abscissa value.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="smoothingL"/> is negative.</exception>
    internal static (int Index, double Derivative)[] CalculateDerivativeOnAbscissa(
        double[] abscissa,
        double[] pressures,
        double smoothingL)
    {
        ArgumentNullException.ThrowIfNull(abscissa);
        ArgumentNullException.ThrowIfNull(pressures);

        if (abscissa.Length != pressures.Length)
            throw new ArgumentException(
                "Abscissa and pressures arrays must have equal length", nameof(pressures));
        if (abscissa.Length < 3)
            throw new ArgumentException(
                "At least 3 data points are required", nameof(abscissa));
        if (smoothingL < 0)
            throw new ArgumentOutOfRangeException(
                nameof(smoothingL), smoothingL, "Smoothing L must be non-negative.");

        for (var i = 0; i < abscissa.Length; i++)
        {
            if (!double.IsFinite(abscissa[i]))
                throw new ArgumentException(
                    "Abscissa contains a non-finite value.", nameof(abscissa));
        }

        var results = new List<(int Index, double Derivative)>();
        var n = abscissa.Length;
        // Sorted input uses the O(n) two-pointer window; anything else uses WindowIndex at O(log
        // n) per point.
        var nondecreasing = IsNonDecreasing(abscissa);

        var prev = -1;
        var next = 0;

        WindowIndex? window = nondecreasing ? null : new WindowIndex(abscissa, smoothingL);

        for (var i = 1; i < n - 1; i++)
        {
            int leftIdx;
            int rightIdx;
            if (nondecreasing)
            {
                AdvanceWindow(abscissa, i, smoothingL, ref prev, ref next);
                // When no point lies beyond L on a side, this path widens to the series end (index
                // 0 or n - 1), unlike the log-time path, which falls back to the adjacent point.
                leftIdx = prev >= 0 ? prev : 0;
                rightIdx = next < n ? next : n - 1;
            }
            else
            {
                // Before pushes i onto its stack, so it must be called once per i in ascending
                // order or later answers are wrong.
                leftIdx = window!.Before(i);
                if (leftIdx < 0)
                    leftIdx = 0;
                rightIdx = window.After(i);
                if (rightIdx < 0)
                    rightIdx = n - 1;
            }

            var dxLeft = abscissa[i] - abscissa[leftIdx];
            var dxRight = abscissa[rightIdx] - abscissa[i];

            // Non-positive spacing comes from repeated abscissa values at a fallback end. Such
            // points are dropped, not reported as zero.
            if (dxLeft <= 0 || dxRight <= 0)
                continue;

            var dpLeft = pressures[i] - pressures[leftIdx];
            var dpRight = pressures[rightIdx] - pressures[i];

            // Each side's slope is weighted by the opposite gap, so the nearer side counts more.
            // Gaps 1 and 3 with slopes 2 and 4 give (2·3 + 4·1)/4 = 2.5.
            var derivative = ((dpLeft / dxLeft) * dxRight + (dpRight / dxRight) * dxLeft) / (dxLeft + dxRight);

            results.Add((i, derivative));
        }

        return results.ToArray();
    }

    private static (double Time, double Derivative)[] CalculateDerivativeInternal(
        double[] outputTimes,
        double[] xFunction,
        double[] pressures,
        double smoothingL)
    {
        var results = new List<(double Time, double Derivative)>();
        var n = xFunction.Length;
        var nondecreasing = IsNonDecreasing(xFunction);

        // Leading NegativeInfinity prefix — produced by t <= 0 in the caller's mapping
        // (log10/ln of a non-positive time is undefined → -Inf, which sorts first). Those
        // points must be skipped, and the sliding window clamped above them so -Inf can
        // never be re-counted as a neighbour after the loop moves past the pre-t=0 points.
        var firstValid = 0;
        while (firstValid < n && double.IsNegativeInfinity(xFunction[firstValid]))
            firstValid++;

        var prev = -1;
        var next = 0;

        WindowIndex? window = nondecreasing ? null : new WindowIndex(xFunction, smoothingL);

        for (var i = 1; i < n - 1; i++)
        {
            // Skipping a -Inf point before calling Before is harmless, because WindowIndex never
            // stacks -Inf values.
            if (double.IsNegativeInfinity(xFunction[i]))
                continue;

            int leftIdx;
            int rightIdx;
            if (nondecreasing)
            {
                AdvanceWindow(xFunction, i, smoothingL, ref prev, ref next);
                // The prev >= firstValid test keeps the -Inf prefix out of the window. The i - 1
                // fallback can still land on a -Inf point, and the check below catches that.
                leftIdx = prev >= firstValid ? prev : i - 1;
                rightIdx = next < n ? next : i + 1;
            }
            else
            {
                leftIdx = window!.Before(i);
                if (leftIdx < 0)
                    leftIdx = i - 1;
                rightIdx = window.After(i);
                if (rightIdx < 0)
                    rightIdx = i + 1;
            }

            if (leftIdx < 0 || rightIdx >= n)
                continue;
            if (double.IsNegativeInfinity(xFunction[leftIdx]) || double.IsNegativeInfinity(xFunction[rightIdx]))
                continue;

            var dxLeft = xFunction[i] - xFunction[leftIdx];
            var dxRight = xFunction[rightIdx] - xFunction[i];
            var dpLeft = pressures[i] - pressures[leftIdx];
            var dpRight = pressures[rightIdx] - pressures[i];

            // Gaps under 1e-10 in x units (repeated times) are skipped. Only the magnitude is
            // tested, so a negative gap from the unsorted fallback is still used.
            if (!(Math.Abs(dxLeft) < 1e-10) && !(Math.Abs(dxRight) < 1e-10))
            {
                var derivative = ((dpLeft / dxLeft) * dxRight + (dpRight / dxRight) * dxLeft) / (dxLeft + dxRight);
                results.Add((outputTimes[i], derivative));
            }
        }

        return results.ToArray();
    }

    /// <summary>
    /// Advances the sliding window bounds one step for a sorted-abscissa series.
    /// For the Bourdet window <c>[x[prev], x[next]]</c>, the invariants are:
    /// <list type="bullet">
    /// <item>after this call <c>prev + 1</c> is the smallest sorted index with
    /// <c>x[j] - x[i] &gt;= -L</c>;</item>
    /// <item>after this call <c>next</c> is one past the largest sorted index
    /// with <c>x[j] - x[i] &lt;= L</c>.</item>
    /// </list>
    /// </summary>
    private static void AdvanceWindow(double[] x, int i, double L, ref int before, ref int after)
    {
        // Both pointers only move forward across calls, since x is sorted and i rises. That holds
        // only if prev and next start at -1 and 0 and are reused for the whole loop.
        var xi = x[i];

        // Stops at i - 1 at most. prev ends as the last index more than L below x[i], or stays
        // unchanged if none is.
        while (before + 1 < i && xi - x[before + 1] > L)
            before++;

        // Restarting at i + 1 keeps i itself out of its own window. With L = 0, values equal to
        // x[i] are passed over, so the right neighbour is the first strictly larger value.
        if (after <= i)
            after = i + 1;
        while (after < x.Length && !(x[after] - xi > L))
            after++;
    }

    /// <summary>
    /// Verifies the core's sorted-abscissa precondition without failing when the
    /// data contains NaN peaks. NaN comparisons are false here, so a NaN peak
    /// falls back to the indexed search.
    /// </summary>
    private static bool IsNonDecreasing(double[] abscissa)
    {
        for (var i = 1; i < abscissa.Length; i++)
        {
            if (!(abscissa[i] >= abscissa[i - 1]))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Labels match case-insensitively, and anything unrecognised gets 0.1, the same as "medium". A
    /// null label throws from ToLowerInvariant. "high" gives 0, meaning adjacent distinct points
    /// only.
    /// </summary>
    public static double RecommendedSmoothing(string dataQuality)
    {
        return dataQuality.ToLowerInvariant() switch
        {
            "high" => 0.0,
            "medium" => 0.1,
            "low" => 0.2,
            "very_low" => 0.5,
            _ => 0.1
        };
    }

    /// <summary>
    /// For unsorted x: After(j) is the first index right of j with x &gt; x[j] + L, and Before(i)
    /// is the nearest index left of i with x &lt; x[i] - L; each returns -1 if none exists. NaN and
    /// -Inf are never stacked, so they are never returned.
    /// </summary>
    private sealed class WindowIndex
    {
        private readonly double[] _x;
        private readonly double _smoothingL;
        private readonly int[] _after;
        private readonly int[] _stack;
        private int _count;

        internal WindowIndex(double[] x, double smoothingL)
        {
            _x = x;
            _smoothingL = smoothingL;
            _after = new int[x.Length];
            // The stack array is used by FillAfter first, then reset and reused for the
            // incremental Before queries.
            _stack = new int[x.Length];

            FillAfter();

            _count = 0;
            if (x.Length > 0 && !double.IsNegativeInfinity(x[0]) && !double.IsNaN(x[0]))
                _stack[_count++] = 0;
        }

        internal int After(int i)
        {
            return _after[i];
        }

        internal int Before(int i)
        {
            var xi = _x[i];
            var count = _count;

            var low = 0;
            var high = count - 1;
            var found = -1;
            while (low <= high)
            {
                var mid = low + ((high - low) >> 1);
                // Stacked values strictly increase from bottom to top, so include holds for a
                // prefix, and the last match is the nearest qualifying index on the left.
                var include = xi - _x[_stack[mid]] > _smoothingL;
                if (include)
                {
                    found = mid;
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }

            var before = found >= 0 ? _stack[found] : -1;

            if (!double.IsNegativeInfinity(xi) && !double.IsNaN(xi))
            {
                // A popped value >= x[i] could only satisfy queries that i also satisfies, and i
                // is nearer.
                while (count > 0 && _x[_stack[count - 1]] >= xi)
                    count--;
                _stack[count++] = i;
            }

            _count = count;
            return before;
        }

        private void FillAfter()
        {
            var count = 0;
            for (var j = _x.Length - 1; j >= 0; j--)
            {
                var xj = _x[j];
                var low = 0;
                var high = count - 1;
                var found = -1;
                while (low <= high)
                {
                    var mid = low + ((high - low) >> 1);
                    // Stacked values strictly decrease from bottom to top, so the last match is
                    // the nearest qualifying index on the right.
                    var include = _x[_stack[mid]] - xj > _smoothingL;
                    if (include)
                    {
                        found = mid;
                        low = mid + 1;
                    }
                    else
                    {
                        high = mid - 1;
                    }
                }

                _after[j] = found >= 0 ? _stack[found] : -1;

                if (!double.IsNegativeInfinity(xj) && !double.IsNaN(xj))
                {
                    while (count > 0 && _x[_stack[count - 1]] <= xj)
                        count--;
                    _stack[count++] = j;
                }
            }
        }
    }
}
