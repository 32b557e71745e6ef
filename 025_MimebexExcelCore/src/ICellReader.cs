namespace Mimebex.Excel.Core;

/// <summary>
/// Reads cell values out of the running workbook.
/// </summary>
public interface ICellReader
{
    /// <summary>The values of <paramref name="rangeAddress"/> as a 1-based 2D array, also for a single cell.</summary>
    object[,] GetRangeValues(string rangeAddress);

    /// <summary>The folder of the active workbook; empty when none is open.</summary>
    string GetWorkbookPath();
}
