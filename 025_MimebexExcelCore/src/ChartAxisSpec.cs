namespace Mimebex.Excel.Core;

/// <summary>
/// The scaling, bounds, units and formatting a chart axis carries, in
/// spreadsheet-native terms and independent of the producing library.
/// </summary>
/// <remarks>
/// One of these describes a single axis — the category axis or one of the value
/// axes — and every member starts out <em>unset</em> (<c>null</c>, <c>false</c> or
/// <see cref="ChartAxisScaleType.Linear"/>), meaning <strong>leave the spreadsheet
/// renderer's own default in place</strong>.
/// <para>
/// Which axis a spec addresses is decided by which property of
/// <see cref="ChartDefinition"/> it sits on: <see cref="ChartDefinition.CategoryAxis"/>,
/// <see cref="ChartDefinition.ValueAxis"/> or <see cref="ChartDefinition.SecondaryValueAxis"/>.
/// Nothing on the axis itself says which one it is.
/// </para>
/// </remarks>
public sealed record ChartAxisSpec
{
    /// <summary>The axis's title text, or <c>null</c> for no axis title.</summary>
    public string? Title { get; init; }

    /// <summary>Linear or logarithmic; see <see cref="ChartAxisScaleType"/>.</summary>
    public ChartAxisScaleType ScaleType { get; init; }

    /// <summary>
    /// The logarithm base for a <see cref="ChartAxisScaleType.Logarithmic"/> axis,
    /// or <c>null</c> to let the spreadsheet default to <c>10</c>. Ignored on a
    /// <see cref="ChartAxisScaleType.Linear"/> axis.
    /// </summary>
    public double? LogBase { get; init; }

    /// <summary>
    /// The fixed minimum of the axis's visible range, or <c>null</c> to fit it to
    /// the data.
    /// </summary>
    public double? Minimum { get; init; }

    /// <summary>
    /// The fixed maximum of the axis's visible range, or <c>null</c> to fit it to
    /// the data.
    /// </summary>
    public double? Maximum { get; init; }

    /// <summary>
    /// The interval between major ticks, or <c>null</c> to let the spreadsheet pick
    /// one.
    /// </summary>
    public double? MajorUnit { get; init; }

    /// <summary>
    /// The interval between minor ticks, or <c>null</c> to let the spreadsheet pick
    /// one.
    /// </summary>
    public double? MinorUnit { get; init; }

    /// <summary>
    /// The axis labels' number format code (e.g. <c>"#,##0"</c>, <c>"0.0%"</c>), or
    /// <c>null</c> to use the spreadsheet's General format.
    /// </summary>
    public string? NumberFormat { get; init; }

    /// <summary>
    /// Whether values are plotted in reverse — for the category axis, right to left
    /// rather than left to right; for a value axis, top to bottom instead of bottom
    /// to top. Defaults to the spreadsheet's own left-to-right / bottom-to-top order.
    /// </summary>
    public bool Reversed { get; init; }

    /// <summary>
    /// Whether major gridlines are drawn for this axis, or <c>null</c> to leave the
    /// gridline display alone, so "unset" stays distinguishable from explicitly off.
    /// </summary>
    public bool? MajorGridlines { get; init; }

    /// <summary>
    /// Where the axis crosses its perpendicular axis, or
    /// <see cref="ChartAxisCrossing.Automatic"/> to let the spreadsheet pick.
    /// </summary>
    public ChartAxisCrossing Crosses { get; init; }

    /// <summary>
    /// Where tick labels are drawn along the axis, or
    /// <see cref="ChartTickLabelPosition.NextToAxis"/> to leave them where the
    /// spreadsheet normally puts them.
    /// </summary>
    public ChartTickLabelPosition TickLabels { get; init; }

    /// <summary>
    /// Whether this spec carries no settings at all — true only when every member
    /// is still unset.
    /// </summary>
    public bool IsEmpty =>
        string.IsNullOrWhiteSpace(Title) &&
        ScaleType == ChartAxisScaleType.Linear &&
        LogBase is null &&
        Minimum is null &&
        Maximum is null &&
        MajorUnit is null &&
        MinorUnit is null &&
        string.IsNullOrWhiteSpace(NumberFormat) &&
        !Reversed &&
        MajorGridlines is null &&
        Crosses == ChartAxisCrossing.Automatic &&
        TickLabels == ChartTickLabelPosition.NextToAxis;
}
