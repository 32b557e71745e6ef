namespace Mimebex.Excel.Core;

/// <summary>Where tick labels are drawn along an axis. NextToAxis is the unset default.</summary>
public enum ChartTickLabelPosition
{
    NextToAxis,
    High,
    Low,
    None
}
