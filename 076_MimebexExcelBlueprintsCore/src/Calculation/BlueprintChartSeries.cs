using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots;


namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>
/// Represents a chart series definition.
/// </summary>
/// <param name="Name">The series name.</param>
/// <param name="ValuesRange">The values range address (e.g., "B2:B10").</param>
/// <param name="Values">The resolved values.</param>
/// <param name="CategoryRange">The category range address.</param>
/// <param name="Categories">The resolved categories.</param>
/// <param name="AxisGroup">The axis group.</param>
/// <param name="Type">The chart type for this series.</param>
public sealed record BlueprintChartSeries(
    string Name,
    string ValuesRange,
    IReadOnlyList<object?> Values,
    string? CategoryRange,
    IReadOnlyList<object?>? Categories,
    ChartAxisGroup AxisGroup,
    SpreadsheetChartType? Type);
