/*
 * Describes a chart as plain records that System.Text.Json serializes. A chart definition holds a
 * list of series records, each with an optional style record, and up to three axis records that
 * share one shape. Properties marked to be ignored when null are left out of the written JSON. The
 * other nullable properties are written as explicit nulls.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mimebex.Excel.Core.Snapshots.Wire;

public sealed record ChartDefinitionDto
{
    /// <summary>
    /// Non-null defaults mean that a chart built without these values still serializes an empty
    /// string and an empty series array rather than null.
    /// </summary>
    public string ChartType { get; init; } = "";
    public string SourceRange { get; init; } = "";
    public IReadOnlyList<ChartSeriesDto> Series { get; init; } = [];
    public string? CategoryRange { get; init; }
    public string? Title { get; init; }
    public string? Anchor { get; init; }
    public string? EndAnchor { get; init; }
    public ChartAxisSpecDto? CategoryAxis { get; init; }
    public ChartAxisSpecDto? ValueAxis { get; init; }
    public ChartAxisSpecDto? SecondaryValueAxis { get; init; }
    /// <summary>
    /// Legend is the only chart-level field that is dropped from the output when it is null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Legend { get; init; }
}

public sealed record ChartAxisSpecDto
{
    public string? Title { get; init; }
    public string? ScaleType { get; init; }
    public double? LogBase { get; init; }
    public double? Minimum { get; init; }
    public double? Maximum { get; init; }
    public double? MajorUnit { get; init; }
    public double? MinorUnit { get; init; }
    public string? NumberFormat { get; init; }
    /// <summary>
    /// The remaining axis settings are omitted when unset, while the earlier ones appear as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Reversed { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? MajorGridlines { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Crosses { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? TickLabels { get; init; }
}

public sealed record ChartSeriesStyleDto
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LineColor { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? LineWidth { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? FillColor { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Marker { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? MarkerSize { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? MarkerColor { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? GapWidth { get; init; }
}

public sealed record ChartSeriesDto
{
    /// <summary>
    /// Both required members must be set in every object initializer, so a series cannot be created
    /// without a name and a values range.
    /// </summary>
    public required string Name { get; init; }
    public required string ValuesRange { get; init; }
    public string? CategoryRange { get; init; }
    public string? AxisGroup { get; init; }
    public string? ChartType { get; init; }
    public string? BubbleSizeRange { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ChartSeriesStyleDto? Style { get; init; }
}
