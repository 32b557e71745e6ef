using System.Globalization;

namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// One row of a lambda document's "Test Cases" table: an <b>Invocation</b>
/// (<c>NAME(arg, …)</c>), the <b>Expected</b> result, and a <b>Tolerance</b>.
/// </summary>
/// <remarks>
/// The Expected column has a tiny result syntax — a single number (<c>1.234</c>) or a bracketed
/// list (<c>[23.7, 22.1, 26.5]</c>). <see cref="ExpectedValues"/> parses it into numbers; a cell
/// that is neither (<c>1.2e</c>, <c>[1, x]</c>) parses to null and the example is skipped rather
/// than guessed. <see cref="Tolerance"/> is the maximum absolute difference (value units) counted
/// as a pass — <c>1</c> = within ±1, <c>0.5</c> = tighter — and falls back to
/// <see cref="LambdaExpectedValues.DefaultTolerance"/> where the column is empty or blank.
/// </remarks>
public sealed record LambdaExample(string Invocation, string Expected, string Tolerance)
{
    /// <summary>
    /// The Expected cell as numbers: one for a plain <c>1.234</c>, several for the bracketed
    /// <c>[23.7, 22.1, 26.5]</c> or braced <c>{23.7, 22.1}</c> list (the brackets are
    /// display-only; values are comma- or semicolon-separated). Null when the cell is neither,
    /// so a bookkeeping cell never reads as a number to compare.
    /// </summary>
    public IReadOnlyList<double>? ExpectedValues => LambdaExpectedValues.Parse(Expected);

    /// <summary>
    /// Maximum absolute difference (value units) counted as a pass — <c>2</c> = within ±2.
    /// Falls back to <see cref="LambdaExpectedValues.DefaultTolerance"/> (0.01) where the column
    /// is empty or blank.
    /// </summary>
    public double ToleranceValue => LambdaExpectedValues.Tolerance(Tolerance);

    /// <summary>
    /// Display form of the Expected cell: bracketed list for several values, the
    /// <paramref name="format"/>-formatted number for one, the raw cell when it does not parse.
    /// </summary>
    public string FormatExpected(string format = "G10") =>
        ExpectedValues is { } values ? LambdaExpectedValues.Format(values, format) : Expected;

    /// <summary>
    /// Whether <paramref name="actual"/> matches <see cref="ExpectedValues"/> at
    /// <see cref="ToleranceValue"/>; the reason is a short human explanation of a mismatch.
    /// </summary>
    public (bool Passed, string? Reason) Compare(IReadOnlyList<double>? actual) =>
        LambdaExpectedValues.Compare(ExpectedValues ?? [], ToleranceValue, actual);
}

/// <summary>
/// The numeric half of a lambda <b>Expected</b> cell — the tiny result syntax executed values
/// are compared against (see <see cref="LambdaExample"/>). A plain decimal, in invariant culture
/// so <c>1.234</c> reads the same on any locale, or a bracketed comma-separated list.
/// </summary>
public static class LambdaExpectedValues
{
    /// <summary>
    /// The default tolerance (maximum absolute difference, value units) applied when an Expected
    /// cell has no Tolerance of its own.
    /// </summary>
    public const double DefaultTolerance = 0.01;

    /// <summary>
    /// No thousands flag, so "1,234" is not one number; commas stay free to separate list items.
    /// There are no whitespace flags either, so every part is trimmed before parsing.
    /// </summary>
    private const NumberStyles ExpectedNumberStyles =
        NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;

    /// <summary>
    /// Parses an Expected cell into its numbers: one for a plain <c>1.234</c>, several for the
    /// bracketed <c>[23.7, 22.1, 26.5]</c> — comma- or semicolon-separated, trimmed, in
    /// invariant culture; the brackets are display-only. <c>{…}</c> braces are accepted as the
    /// same list shape. Null where the cell is neither — a malformed number, an empty list — so
    /// bookkeeping text never masquerades as a value to compare.
    /// </summary>
    /// <remarks>
    /// Uses <see cref="double.TryParse(string?, NumberStyles, IFormatProvider?, out double)"/>
    /// so a malformed numeral yields null (the example is skipped) rather than an exception.
    /// </remarks>
    public static IReadOnlyList<double>? Parse(string? text)
    {
        // Null, empty and whitespace-only cells all give null, never an empty list.
        if (string.IsNullOrWhiteSpace(text)) return null;
        var trimmed = text.Trim();

        // The opening and closing delimiters must be a matching pair. "[1, 2}" is not a list; it
        // falls through to the single-number parse and fails.
        if ((trimmed.StartsWith('[') && trimmed.EndsWith(']'))
            || (trimmed.StartsWith('{') && trimmed.EndsWith('}')))
        {
            var inner = trimmed[1..^1];
            // "[]" and "[  ]" give null rather than an empty list, so an empty expectation never
            // comes from a list cell.
            if (string.IsNullOrWhiteSpace(inner)) return null;
            var list = new List<double>();
            // Commas and semicolons may be mixed, so "[1; 2, 3]" gives three values. A trailing
            // separator, as in "[1,]", leaves an empty part that fails to parse.
            foreach (var part in inner.Split([',', ';']))
            {
                // A single bad item rejects the whole cell; a partial list is never returned.
                if (!double.TryParse(part.Trim(), ExpectedNumberStyles, CultureInfo.InvariantCulture, out var item)) return null;
                list.Add(item);
            }

            return list;
        }

        return double.TryParse(trimmed, ExpectedNumberStyles, CultureInfo.InvariantCulture, out var value)
            ? [value]
            : null;
    }

    /// <summary>
    /// Renders expected values for display: a bracketed comma list for several, the lone
    /// <paramref name="format"/>-formatted number for one, <c>(none)</c> for null or empty.
    /// </summary>
    public static string Format(IReadOnlyList<double>? values, string format = "G10")
    {
        if (values is null || values.Count == 0) return "(none)";
        if (values.Count == 1) return values[0].ToString(format, CultureInfo.InvariantCulture);
        return "[" + string.Join(", ", values.Select(v => v.ToString(format, CultureInfo.InvariantCulture))) + "]";
    }

    /// <summary>
    /// An Expected cell's Tolerance: the maximum absolute difference (value units) counted as a
    /// pass, parsed in invariant culture; empty or blank falls back to <see cref="DefaultTolerance"/>,
    /// an unparsable value gives 0.
    /// </summary>
    public static double Tolerance(string? text) =>
        string.IsNullOrWhiteSpace(text)
            ? DefaultTolerance
            : double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;

    /// <summary>
    /// Whether <paramref name="actual"/> matches <paramref name="expected"/> at
    /// <paramref name="tolerance"/> — a pass is element-wise
    /// <c>|actual - expected| &lt;= tolerance</c> and an exactly equal count.
    /// A null <paramref name="expected"/> is treated as an empty expectation.
    /// </summary>
    public static (bool Passed, string? Reason) Compare(
        IReadOnlyList<double> expected, double tolerance, IReadOnlyList<double>? actual)
    {
        expected ??= [];
        // Zip stops at the shorter list, so this count check is the only thing that makes a
        // missing or extra value fail. A null actual always fails here.
        if (actual is null || actual.Count != expected.Count)
        {
            // For example, actual [1, 2] against one expected value gives "Returned 2 value(s),
            // expected 1 ([1, 2])". A null actual reports 0 and "(none)".
            return (false,
                $"Returned {actual?.Count ?? 0} value(s), expected {expected.Count} " +
                $"({Format(actual ?? [])})");
        }

        // The bound is inclusive: expected 2 with tolerance 0.5 passes 2.5 and fails 2.6. NaN
        // never passes. Two empty lists pass, because All over no pairs is true.
        return (actual.Zip(expected).All(p => Math.Abs(p.First - p.Second) <= tolerance), null);
    }

    /// <summary>
    /// Converts an executed lambda <i>result</i> into the numbers
    /// <see cref="Compare"/> checks: a number alone is one value; a
    /// rectangular result — <c>object[,]</c>, or an <c>object[]</c> — flattens row-major.
    /// Null where the result is null or not purely numeric (any non-numeric member → null, so
    /// the example is skipped rather than misread).
    /// </summary>
    public static IReadOnlyList<double>? Flatten(object? value)
    {
        if (value is null) return null;
        switch (value)
        {
            // Only double, long, float and decimal count as numbers. An int, a string or a bool
            // gives null.
            case double: case long: case float: case decimal:
                return [Convert.ToDouble(value, CultureInfo.InvariantCulture)];
            case object[,] grid:
            {
                // Length is rows × columns, so a 2×3 grid reserves 6 slots.
                var flat = new List<double>(grid.Length);
                // Walking from the lower bound to the upper bound also handles arrays that are not
                // zero-based. Rows are the outer loop, so {{1,2},{3,4}} flattens to [1, 2, 3, 4].
                for (var r = grid.GetLowerBound(0); r <= grid.GetUpperBound(0); r++)
                for (var c = grid.GetLowerBound(1); c <= grid.GetUpperBound(1); c++)
                {
                    // One blank, text or error cell makes the whole result null instead of
                    // shortening it.
                    if (AsNumber(grid[r, c]) is not { } n) return null;
                    flat.Add(n);
                }

                return flat;
            }
            // Nested arrays are not flattened: an inner object[] is not a number, so the result is
            // null.
            case object[] vector:
            {
                var flat = new List<double>(vector.Length);
                foreach (var item in vector)
                {
                    if (AsNumber(item) is not { } n) return null;
                    flat.Add(n);
                }

                return flat;
            }
            default:
                return AsNumber(value) is { } single ? [single] : null;
        }
    }

    /// <summary>
    /// This accepts the same four types as the scalar case in Flatten, so a grid cell and a lone
    /// value count as numbers under one rule.
    /// </summary>
    private static double? AsNumber(object? value) => value switch
    {
        double or long or float or decimal => Convert.ToDouble(value, CultureInfo.InvariantCulture),
        _ => null
    };
}
