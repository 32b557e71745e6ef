namespace Mimebex.Excel.Core;

/// <summary>A point-marker glyph's shape. Names match the workbook engine's marker styles, which are mapped by name.</summary>
public enum ChartMarkerStyle
{
    None,
    Circle,
    Square,
    Diamond,
    Triangle,
    X,
    Plus,
    Star,
    Dash,
    Dot
}

/// <summary>
/// One series' own render settings. Every member starts out unset (<c>null</c>), meaning leave the
/// spreadsheet's default in place.
/// </summary>
public sealed record ChartSeriesStyle
{
    public string? LineColor { get; init; }
    public double? LineWidth { get; init; }
    public string? FillColor { get; init; }
    public ChartMarkerStyle? Marker { get; init; }
    public int? MarkerSize { get; init; }
    public string? MarkerColor { get; init; }
    public int? GapWidth { get; init; }

    /// <summary>True only when every member is still unset.</summary>
    public bool IsEmpty =>
        LineColor is null &&
        LineWidth is null &&
        FillColor is null &&
        Marker is null &&
        MarkerSize is null &&
        MarkerColor is null &&
        GapWidth is null;
}
