namespace Mimebex.Excel.Core;

/// <summary>Where an axis crosses its perpendicular axis. Automatic is the unset default.</summary>
public enum ChartAxisCrossing
{
    Automatic,
    Minimum,
    Maximum
}
