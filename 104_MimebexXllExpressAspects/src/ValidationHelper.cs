using System.Globalization;

namespace Mimebex.XllExpress.Aspects;

/// <summary>
/// Static helpers for validating and converting Excel worksheet input arrays into .NET
/// types before invoking a UDF.
/// </summary>
public static class ValidationHelper
{
    /// <summary>
    /// Relative tolerance used when asking whether <c>t</c> matches one of a
    /// set of sample points (see <see cref="IndexOfSamplePoint"/>).
    /// </summary>
    public const double SampleRelativeTolerance = 1e-12;

    /// <summary>
    /// Method to convert an object[,] array into a list of doubles.
    /// </summary>
    /// <param name="rangeValues">A collection of elements in a range to convert to a list.</param>
    public static List<double> ExcelObjectToList(object rangeValues)
    {
        // Only object[,] is accepted; a scalar is rejected rather than wrapped.
        if (rangeValues is not object[,] range2D)
            throw new ArgumentException("Expected a 2D array (object[,]).", nameof(rangeValues));
        var rows = range2D.GetLength(0);
        var columns = range2D.GetLength(1);
        // A 1xN row or Nx1 column passes, including a single cell.
        if (rows != 1 && columns != 1) // Invalid dimension error
            throw new ArgumentException("Range must be a single row or column.", nameof(rangeValues));

        // Enumerating a 2D array runs row by row. Cast unboxes each cell, so every cell must hold
        // a boxed double; an empty cell or text throws InvalidCastException.
        return range2D.Cast<double>().ToList();
    }

    /// <summary>
    /// Method to determine if two lists are of the same length.
    /// </summary>
    /// <param name="list1">Comparison value.</param>
    /// <param name="list2">Comparison value.</param>
    public static bool IsListCountTheSame(IList<double> list1, IList<double> list2)
    {
        return list1.Count == list2.Count;
    }

    /// <summary>
    /// Shared "same length" precondition check for function engines whose sibling inputs
    /// must be paired up, throwing an <see cref="ArgumentException"/> with the standard
    /// message when the lists differ in count (<c>"Lists must have the same count. Got 3 and 2."</c>).
    /// </summary>
    /// <param name="list1">First list.</param>
    /// <param name="list2">Second list.</param>
    /// <exception cref="ArgumentException">
    /// Thrown when <paramref name="list1"/> and <paramref name="list2"/> have different counts.
    /// </exception>
    public static void ValidateListCountsMatch(IList<double> list1, IList<double> list2)
    {
        if (list1.Count != list2.Count)
            throw new ArgumentException(
                $"Lists must have the same count. Got {list1.Count} and {list2.Count}.");
    }

    /// <summary>
    /// Precondition check that <paramref name="values"/> is strictly increasing,
    /// throwing an <see cref="ArgumentException"/> naming the parameter and the first
    /// offending entry otherwise.
    /// </summary>
    /// <param name="values">Value series to check, in order.</param>
    /// <param name="parameterName">
    /// Parameter name used in the exception message, e.g. "xValues".
    /// </param>
    /// <exception cref="ArgumentException">
    /// Thrown when an entry is less than or equal to the entry before it. The message
    /// suggests sorting the data by <paramref name="parameterName"/>, and removing
    /// duplicates.
    /// </exception>
    public static void ValidateStrictlyIncreasing(IList<double> values, string parameterName)
    {
        for (var i = 1; i < values.Count; i++)
        {
            // Written as !(a > b) so a NaN entry also fails, since every comparison with NaN is
            // false. For example, [1, 3, 3] fails at entry 3 against entry 2. Lists of zero or one
            // entry always pass.
            if (!(values[i] > values[i - 1]))
                throw new ArgumentException(
                    $"{parameterName} must be strictly increasing, but entry {i + 1} ({Format(values[i])}) is not greater " +
                    $"than entry {i} ({Format(values[i - 1])}). Sort the data by {parameterName}, and remove repeated values.");
        }
    }

    /// <summary>
    /// Precondition check that every value in <paramref name="values"/> is distinct
    /// (and not NaN), throwing an <see cref="ArgumentException"/> naming the parameter
    /// and the first offending entry otherwise.
    /// </summary>
    /// <param name="values">Value series to check.</param>
    /// <param name="parameterName">
    /// Parameter name used in the exception message, e.g. "xValues".
    /// </param>
    /// <exception cref="ArgumentException">
    /// Thrown when an entry equals an earlier entry, or is NaN.
    /// </exception>
    public static void ValidateDistinct(IList<double> values, string parameterName)
    {
        var seen = new HashSet<double>();
        for (var i = 0; i < values.Count; i++)
        {
            // NaN is checked before the set because double.Equals treats NaN as equal to NaN.
            // Without this, a single NaN would pass and a second would be reported as a duplicate.
            if (double.IsNaN(values[i]))
                throw new ArgumentException($"{parameterName} entry {i + 1} is not a number.");
            // HashSet.Add returns false for a value already seen. Entry numbers in the message are
            // 1-based.
            if (!seen.Add(values[i]))
                throw new ArgumentException(
                    $"{parameterName} has the value {Format(values[i])} more than once (entry {i + 1}). " +
                    "Each value must appear once.");
        }
    }

    /// <summary>
    /// Precondition lookup for interpolation-style inputs: locate a sample point in a
    /// series of sample points without requiring the series to be sorted, returning the
    /// index of the entry equal to <paramref name="t"/>, or throwing an
    /// <see cref="ArgumentException"/> describing where <paramref name="t"/> falls when
    /// there is no such match. A candidate must agree with <paramref name="t"/> to relative
    /// tolerance <see cref="SampleRelativeTolerance"/>, tightened to a thousandth of the
    /// gap to any other distinct entry, so a near-duplicate sample point is rejected
    /// rather than silently matched to the wrong entry.
    /// </summary>
    /// <param name="values">Candidate sample points, in any order.</param>
    /// <param name="t">Sample point to locate.</param>
    /// <param name="valuesName">
    /// Name of the candidate series in the error text, e.g. "spreadDurations".
    /// </param>
    /// <returns>The zero-based index of the matching entry.</returns>
    /// <exception cref="ArgumentException">
    /// Thrown when no entry matches <paramref name="t"/> unambiguously.
    /// </exception>
    public static int IndexOfSamplePoint(IList<double> values, double t, string valuesName)
    {
        // Without this, a NaN t would compare false against every entry, and the message would say
        // there are none even when entries exist.
        if (!double.IsFinite(t))
            throw new ArgumentException($"t ({Format(t)}) must be one of the sample points in {valuesName}, but it is not a finite number.");
        var nearest = -1;
        double? lower = null;   // greatest entry that is < t
        double? upper = null;   // least entry that is > t
        for (var i = 0; i < values.Count; i++)
        {
            // Strict < keeps the first of equally near entries.
            if (nearest < 0 || Math.Abs(values[i] - t) < Math.Abs(values[nearest] - t))
                nearest = i;
            // Entries equal to t are neither lower nor upper. These bounds only feed the error
            // text.
            if (values[i] < t && (lower == null || values[i] > lower))
                lower = values[i];
            if (values[i] > t && (upper == null || values[i] < upper))
                upper = values[i];
        }
        if (nearest >= 0)
        {
            // The tolerance is derived from the candidate entries: a t must match a single
            // entry essentially exactly. It also must not overlap the other entries, so a
            // near-duplicate sample point is rejected, not silently matched.
            var matched = values[nearest];
            // The relative bound scales with magnitude, so near zero it shrinks toward zero, and t
            // = 0 matches only an exact 0.
            var tolerance = SampleRelativeTolerance * Math.Max(Math.Abs(matched), Math.Abs(t));
            for (var i = 0; i < values.Count; i++)
            {
                var gap = Math.Abs(values[i] - matched);
                // Exact duplicates of the matched value have gap 0 and do not tighten the bound.
                // For example, with entries 1000000 and 1000000.0000001 and t = 1000000.00000002,
                // the relative bound is about 1e-6 but the gap bound is 1e-10. t is therefore
                // rejected instead of matched to 1000000.
                if (gap > 0)
                    tolerance = Math.Min(tolerance, gap / 1000);
            }
            if (Math.Abs(matched - t) <= tolerance)
                return nearest;
        }
        // Empty values arrive here with nearest at -1 and give "there are none".
        var where = lower != null && upper != null
            ? $"it falls between {Format(lower.Value)} and {Format(upper.Value)}"
            : upper != null ? $"it is before the first ({Format(upper.Value)})"
            : lower != null ? $"it is after the last ({Format(lower.Value)})"
            : "there are none";
        throw new ArgumentException(
            $"t ({Format(t)}) must be one of the sample points in {valuesName}, but {where}.");
    }

    /// <summary>
    /// Precondition check that <paramref name="values"/> holds at least <paramref name="minimum"/>
    /// entries, throwing an <see cref="ArgumentException"/> otherwise — the standard
    /// guard for inputs a kernel requires at least one (or more) of.
    /// </summary>
    /// <param name="values">The worksheet values to check.</param>
    /// <param name="minimum">The minimum required count.</param>
    /// <param name="parameterName">Parameter name used in the exception message.</param>
    /// <exception cref="ArgumentException">Thrown when the list holds fewer than <paramref name="minimum"/> values.</exception>
    /// <example>
    /// <code>
    /// // yieldDurations must hold at least the 2 durations the spline needs.
    /// ValidationHelper.ValidateMinimumCount(yieldDurations, 2, nameof(yieldDurations));
    /// </code>
    /// </example>
    public static void ValidateMinimumCount(IList<double> values, int minimum, string parameterName)
    {
        // A minimum of 0 or less always passes.
        if (values.Count < minimum)
            throw new ArgumentException($"{parameterName} needs at least {minimum} values; got {values.Count}.");
    }

    /// <summary>
    /// Formats a number for an error message with the invariant "G" format, so the
    /// text does not depend on the user's culture.
    /// </summary>
    public static string Format(double value) =>
        value.ToString("G", CultureInfo.InvariantCulture);

    /// <summary>
    /// Converts a 2D range to a 1D array, requiring a single row or column.
    /// </summary>
    public static double[] ToOneDimensionalArray(double[,] range)
    {
        var rows = range.GetLength(0);
        var columns = range.GetLength(1);
        // A 0x0 range is rejected, and a 0x1 range returns an empty array.
        if (rows != 1 && columns != 1)
            throw new ArgumentException("Range must be a single row or column.", nameof(range));

        var one = new double[range.Length];
        var n = 0;
        // Copies row by row, the same order as ExcelObjectToList.
        for (var i = 0; i < rows; i++)
            for (var j = 0; j < columns; j++)
                one[n++] = range[i, j];
        return one;
    }
    
    /// <summary>
    /// Safely extracts a double value from an Excel parameter, returning defaultValue if missing/empty.
    /// Handles all Excel's variant types gracefully.
    /// </summary>
    public static double GetOptionalDouble(object? value, double defaultValue)
    {
        // All four mean no value was supplied, and each yields the default.
        if (value == null || value is ExcelDna.Integration.ExcelMissing || 
            value is ExcelDna.Integration.ExcelEmpty || value is System.Reflection.Missing)
            return defaultValue;
        
        if (value is double doubleValue)
            return doubleValue;
        
        // Any other value goes through its string form and the current culture's number format.
        // Text that does not parse, including booleans, yields the default instead of an error.
        return double.TryParse(value.ToString(), out double parsed) ? parsed : defaultValue;
    }
}
