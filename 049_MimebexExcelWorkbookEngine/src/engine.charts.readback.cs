/*
 * Declares immutable records for a chart, its series, a cartesian axis and a series style; a chart
 * keeps its series in a read-only list, and records compare by value.
 */
namespace Mimebex.Excel.WorkbookEngine;

/// <summary>Engine-level chart model for readback and future chart authoring.</summary>
public sealed record EngineChart(
    string Name,
    string Sheet,
    EngineChartType? Type,
    string Position,
    string Title,
    EngineLegendPosition? Legend,
    IReadOnlyList<EngineChartSeries> Series
);

/// <summary>Engine-level chart series model.</summary>
public sealed record EngineChartSeries(
    string Name,
    EngineChartType? Type,
    EngineAxisGroup AxisGroup,
    string Values,
    string? Categories,
    string? BubbleSizes
);

/// <summary>Engine-level cartesian chart axis model.</summary>
public sealed record EngineChartAxis(
    string? Title,
    double? Minimum,
    double? Maximum,
    double? MajorUnit,
    double? MinorUnit,
    bool Logarithmic,
    double LogBase,
    string? NumberFormat,
    EngineAxisPosition Position = EngineAxisPosition.Automatic,
    bool Reversed = false,
    bool MajorGridlines = false,
    EngineTickLabelPosition TickLabels = EngineTickLabelPosition.NextToAxis
);

/// <summary>Engine-level chart series visual style.</summary>
public sealed record EngineSeriesStyle
{
    /// <summary>
    /// Each style property is init-only and nullable, so a style is set through an object
    /// initializer, omitted members stay null, and with-expressions make changed copies.
    /// </summary>
    public string? LineColor { get; init; }
    public double? LineWidth { get; init; }
    public string? FillColor { get; init; }
    public EngineMarkerStyle? Marker { get; init; }
    /// <summary>
    /// Marker size and gap width are integers, unlike the double line width.
    /// </summary>
    public int? MarkerSize { get; init; }
    public string? MarkerColor { get; init; }
    public int? GapWidth { get; init; }
}
