namespace Mimebex.Excel.Core;

/// <summary>Where a chart's legend is shown; None hides it.</summary>
public enum ChartLegendPlacement
{
    None,
    Bottom,
    Top,
    Left,
    Right,
    Corner
}
