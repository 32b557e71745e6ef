namespace Mimebex.Excel.WorkbookEngine;

/// <summary>An interactive Excel's Excel Tables (ListObjects): enumeration, addition, row editing, resizing, column editing, and deletion.</summary>
public interface IEngineTables
{
    /// <summary>Gets the Excel Tables (ListObjects) of a sheet.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <returns>The sheet's Tables, in order.</returns>
    IReadOnlyList<EngineTable> GetTables(string sheet);

    /// <summary>Adds data rows to a Table, growing its range.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="table">The Table's name.</param>
    /// <param name="index">The 1-based row index to insert at — 0 appends at the end.</param>
    /// <param name="values">The rows to add, each as wide as the Table, one value per column.</param>
    void AddTableRows(string sheet, string table, int index, object[,] values);

    /// <summary>Adds an Excel Table (ListObject) over a range.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="address">The range to make the Table over.</param>
    /// <param name="hasHeaders">Whether the range's first row is a header row.</param>
    /// <param name="name">The Table's name.</param>
    /// <returns>The added Table, with the name Excel actually assigned.</returns>
    EngineTable AddTable(string sheet, string address, bool hasHeaders, string name);

    /// <summary>Sets an Excel Table (ListObject)'s name, header and total rows, or style.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="table">The Table's current name.</param>
    /// <param name="name">The Name to set, or <see langword="null"/> to leave it.</param>
    /// <param name="showHeaders">Whether to show a header row, or <see langword="null"/> to leave it.</param>
    /// <param name="showTotals">Whether to show a total row, or <see langword="null"/> to leave it.</param>
    /// <param name="style">The Table style name, or <see langword="null"/> to leave it.</param>
    void SetTable(string sheet, string table, string? name = null, bool? showHeaders = null, bool? showTotals = null, string? style = null);

    /// <summary>Resizes an Excel Table (ListObject) to a new range.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="table">The Table's name.</param>
    /// <param name="address">The new range.</param>
    void ResizeTable(string sheet, string table, string address);

    /// <summary>Adds a column to an Excel Table (ListObject).</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="table">The Table's name.</param>
    /// <param name="index">The 1-based column position to insert at — 0 appends at the end.</param>
    /// <param name="name">The column's header name.</param>
    /// <param name="values">The column's data cells, or <see langword="null"/> for none.</param>
    void AddTableColumn(string sheet, string table, int index, string name, object?[]? values);

    /// <summary>Deletes a column from an Excel Table (ListObject).</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="table">The Table's name.</param>
    /// <param name="index">The 1-based column position (within the Table).</param>
    void DeleteTableColumn(string sheet, string table, int index);

    /// <summary>Deletes data rows from an Excel Table (ListObject), shifting the rest up.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="table">The Table's name.</param>
    /// <param name="index">The 1-based starting data-row position.</param>
    /// <param name="count">The number of data rows to delete.</param>
    void DeleteTableRows(string sheet, string table, int index, int count);

    /// <summary>Deletes an Excel Table (ListObject).</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="table">The Table's name.</param>
    /// <param name="keepCells">Whether to keep the Table's cells as an ordinary range.</param>
    void DeleteTable(string sheet, string table, bool keepCells);
}
