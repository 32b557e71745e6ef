namespace Mimebex.Excel.WorkbookEngine;

/// <summary>An interactive Excel's structural operations: inserting and deleting cells or ranges, shifting the rest.</summary>
public interface IEngineStructure
{
    /// <summary>Inserts cells at an address, shifting the existing cells down or right to make room.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="address">The cells to insert.</param>
    /// <param name="shift">Whether existing cells move down or right.</param>
    void InsertCells(string sheet, string address, EngineInsertShift shift);

    /// <summary>Deletes cells at an address, shifting the rest up or left.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="address">The cells to delete.</param>
    /// <param name="shift">Whether cells shift up or left.</param>
    void DeleteCells(string sheet, string address, EngineDeleteShift shift);
}
