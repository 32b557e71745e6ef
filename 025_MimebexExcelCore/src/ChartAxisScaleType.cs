namespace Mimebex.Excel.Core;

/// <summary>How values are spaced along an axis. Linear is the unset default.</summary>
public enum ChartAxisScaleType
{
    Linear,
    Logarithmic
}
