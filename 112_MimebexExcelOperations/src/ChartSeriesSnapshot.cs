namespace Mimebex.Excel.Operations;

/// <summary>
/// Summary snapshot of one chart series: its name, source ranges, and a
/// per-variant point count over the resolved Y-values — the shape parity
/// signal (counting numeric vs text vs error vs empty points) without
/// leaking the whole data range into the response.
/// </summary>
public record ChartSeriesSnapshot
{
    /// <summary>
    /// Strings default to empty rather than null, so a series with no name or source range still
    /// carries a string value.
    /// </summary>
    public string Name { get; init; } = "";
    public string Values { get; init; } = "";
    public string Categories { get; init; } = "";
    /// <summary>
    /// Counts default to 0, so a value kind that never occurs reads as zero.
    /// </summary>
    public int Points { get; init; }
    public int Numbers { get; init; }
    public int Zeros { get; init; }
    public int Dates { get; init; }
    public int Text { get; init; }
    public int Errors { get; init; }
    public int Empty { get; init; }
}

/// <summary>
/// Summary of a chart's category axis. <paramref name="Kind"/> is
/// <c>text</c>/<c>dates</c>/<c>empty</c>/<c>mixed</c>/<c>error</c>
/// (error = unresolvable categories ref); <paramref name="Count"/> is the
/// resolved category entry count; <paramref name="First"/>/<paramref name="Last"/>
/// are compact renderings (input form for refs, value text for inline
/// cells; first entry only for inline refs — last waits on the lazy
/// projection).
/// </summary>
public record ChartCategoriesSnapshot(
    string Range,
    string Kind,
    int Count,
    string First,
    string Last);
