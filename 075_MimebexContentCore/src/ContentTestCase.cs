using System.Globalization;

using Mimebex.Content.Core.Parsing;

namespace Mimebex.Content.Core;

/// <summary>
/// One row of a Test Cases table: a named input set, its expected outputs, and the accepted
/// tolerance.
/// </summary>
public sealed record ContentTestCase(string Case, string Set, string Expect, string Tolerance)
{
    /// <summary>Tolerance used when a row leaves the cell empty.</summary>
    public const string DefaultTolerance = "0.1%";

    /// <summary>
    /// Lower bound on the allowed difference, so an expected 0 with a percentage tolerance still
    /// accepts values within 1e-12 instead of needing exact equality.
    /// </summary>
    private const double Floor = 1e-12;

    public IReadOnlyList<NamedValue> ReadInputs() => NamedValue.ParseList(Set);

    public IReadOnlyList<NamedValue> ReadExpected() => NamedValue.ParseList(Expect);

    /// <summary>
    /// True when <paramref name="actual"/> is equal to <paramref name="expected"/> within this
    /// row's tolerance. Matching is by value only; where the value came from is not part of it.
    /// </summary>
    public bool Within(object? expected, object? actual)
    {
        // Strings and bools must match exactly; the tolerance does not apply to them.
        if (expected is string text)
            return actual is string other && string.Equals(text, other, StringComparison.Ordinal);

        if (expected is bool flag)
            return actual is bool actualFlag && actualFlag == flag;

        double wanted = Convert.ToDouble(expected, CultureInfo.InvariantCulture);
        // Only these numeric types are compared; a numeric string or any other type fails.
        if (actual is not (double or float or decimal or int or long or short))
            return false;

        double got = Convert.ToDouble(actual, CultureInfo.InvariantCulture);
        (double value, bool relative) = ParseTolerance(string.IsNullOrWhiteSpace(Tolerance)
            ? DefaultTolerance
            : Tolerance);

        // Example: 0.1% of an expected 200 allows 0.2, so 199.8 to 200.2 pass.
        double allowed = relative ? value * Math.Abs(wanted) : value;
        return Math.Abs(got - wanted) <= Math.Max(allowed, Floor);
    }

    /// <summary>Build the cases recorded in a markdown document body.</summary>
    public static IReadOnlyList<ContentTestCase> FromMarkdown(string? body)
    {
        if (string.IsNullOrWhiteSpace(body))
            return Array.Empty<ContentTestCase>();

        // Only the first section named Test Cases, in any casing, is read.
        ContentSection? section = SectionExtractor
            .Extract(body.Replace("\r\n", "\n", StringComparison.Ordinal))
            .FirstOrDefault(s => s.Name.Equals("Test Cases", StringComparison.OrdinalIgnoreCase));

        return section is null ? Array.Empty<ContentTestCase>() : ParseTable(section.Content);
    }

    /// <summary>Parse a Test Cases table, with or without its header row.</summary>
    public static IReadOnlyList<ContentTestCase> ParseTable(string section)
    {
        string[]? header = MarkdownTable.Header(section);
        IEnumerable<string[]> rows = MarkdownTable.Rows(section);
        // A first row not headed Case is data, so it is kept as the first case.
        if (header is not null && !header[0].Equals("Case", StringComparison.OrdinalIgnoreCase))
            rows = rows.Prepend(header);

        // Rows whose cells are all empty are dropped; missing cells become empty strings.
        return rows
            .Where(cells => cells.Any(cell => cell.Length > 0))
            .Select(cells => new ContentTestCase(Cell(cells, 0), Cell(cells, 1), Cell(cells, 2), Cell(cells, 3)))
            .ToList();
    }

    private static string Cell(string[] cells, int index) =>
        index < cells.Length ? cells[index] : "";

    /// <summary>Parse a tolerance cell: a number with or without a trailing % (a percentage of the expected value).</summary>
    private static (double Value, bool Relative) ParseTolerance(string tolerance)
    {
        string text = tolerance.Trim();
        bool relative = text.EndsWith('%');
        // "5%" gives relative 0.05; "0.5" gives absolute 0.5; negative values throw.
        string number = relative ? text[..^1] : text;
        if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) || value < 0)
            throw new FormatException($"Tolerance '{tolerance}' is not a number, with or without %.");

        return (relative ? value / 100.0 : value, relative);
    }
}
