using System.Globalization;

namespace Mimebex.Excel.Core;

/// <summary>
/// Converts a typed cell value (the <c>object?</c> yielded by
/// <see cref="ExcelCellValueReader"/> or <see cref="ExcelRangeReader"/>) into its
/// canonical textual form — the representation a spreadsheet displays for that value.
/// </summary>
/// <remarks>
/// <para>
/// Centralised here because two features that read cell values (snapshot extraction and
/// CSV export) must agree exactly: a cell header used to match a live cell has to be
/// produced by the same function that reads that cell.
/// </para>
/// <para>
/// Type fidelity survives the conversion to text as follows:
/// </para>
/// <list type="bullet">
///   <item><description><c>null</c> → <c>null</c> (an empty cell — the text form of "no value"
///         is the absence of text).</description></item>
///   <item><description><c>string</c> → itself.</description></item>
///   <item><description><c>bool</c> → <c>TRUE</c> / <c>FALSE</c>.</description></item>
///   <item><description><c>DateTime</c> → ISO 8601. A midnight value is a date and is written
///         without a time; a value with a time-of-day keeps its time to the second.</description></item>
///   <item><description>Numbers → the invariant culture's default formatting: <c>double</c>,
///         <c>float</c> and <c>decimal</c> via their default formatting, integral types via their
///         plain digits. The invariant culture guarantees <c>"1.23"</c> regardless of the
///         host's locale.</description></item>
/// </list>
/// </remarks>
public static class CellValueFormatter
{
    /// <summary>Formats a typed cell value to its canonical text form; see the class remarks.</summary>
    /// <param name="value">The value yielded by a cell read, or <c>null</c> for an empty cell.</param>
    /// <returns>The canonical text, or <c>null</c> when <paramref name="value"/> is <c>null</c>.</returns>
    public static string? Format(object? value) => value switch
    {
        null => null,
        string s => s,
        DateTime d => d.TimeOfDay == TimeSpan.Zero
            ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
        double n => n.ToString(CultureInfo.InvariantCulture),
        float n => n.ToString(CultureInfo.InvariantCulture),
        decimal n => n.ToString(CultureInfo.InvariantCulture),
        long n => n.ToString(CultureInfo.InvariantCulture),
        int n => n.ToString(CultureInfo.InvariantCulture),
        bool b => b ? "TRUE" : "FALSE",
        _ => value.ToString(),
    };
}
