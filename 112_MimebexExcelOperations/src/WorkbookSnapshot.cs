using System.Text.Json.Serialization;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// A snapshot of one cell, for JSON output.
/// </summary>
public record CellSnapshot
{
    /// <summary>
    /// Defaults to "" rather than null, so an unset address is written as an empty string.
    /// </summary>
    public string Address { get; init; } = "";

    /// <summary>The cell's value as text.</summary>
    public string? Value { get; init; }

    /// <summary>Formula text, or null when the cell holds a literal.</summary>
    public string? Formula { get; init; }

    public uint? StyleIndex { get; init; }

    /// <summary>The value's kind, for telling numbers, dates and text apart in JSON.</summary>
    public string? DataType { get; init; }

    /// <summary>The displayed text, which depends on the number format.</summary>
    public string? Text { get; init; }

    /// <summary>The cell's number format.</summary>
    public string? NumberFormat { get; init; }

    /// <summary>Whether the cell holds a formula, as opposed to a literal.</summary>
    public bool IsFormula => Formula != null;
}

/// <summary>
/// One chart: its type, title, source range, anchor, series and categories.
/// </summary>
public record ChartSnapshot
{
    /// <summary>
    /// Required, so an object initializer that leaves Id out does not compile.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>Written by name.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter<SpreadsheetChartType>))]
    public required SpreadsheetChartType ChartType { get; init; }

    public string? Title { get; init; }

    /// <summary>The chart's own declared data source when it names one.</summary>
    public string? SourceRange { get; init; }

    /// <summary>The top-left anchor, or null when none is known.</summary>
    public string? Anchor { get; init; }

    /// <summary>
    /// Defaults to an empty list, so a chart without series is written as [] rather than null.
    /// </summary>
    public IReadOnlyList<ChartSeriesSnapshot> Series { get; init; } = [];

    public ChartCategoriesSnapshot Categories { get; init; }

    /// <summary>Problems met while reading the chart.</summary>
    public IReadOnlyList<string> Warnings { get; init; } = [];
}
