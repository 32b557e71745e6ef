namespace Mimebex.Excel.Core;

/// <summary>Which of a chart's two value axes a series plots against.</summary>
public enum ChartAxisGroup
{
    Primary,
    Secondary
}
