namespace Mimebex.Excel.WorkbookEngine;

/// <summary>A range's or a chart's image, as PNG bytes.</summary>
public interface IEngineImages
{
    /// <summary>A range's own image, as rendered by the host.</summary>
    byte[] ReadRangeImage(string sheet, string address);

    /// <summary>A chart's own image, as drawn by the host.</summary>
    byte[] ReadChartImage(string sheet, string chart);
}
