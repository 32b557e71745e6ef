namespace Mimebex.Excel.WorkbookEngine;

/// <summary>An interactive Excel's full sheet lifecycle: enumeration, addition, renaming, deletion, activation, and freeze panes.</summary>
public interface IEngineSheets
{
    /// <summary>Gets each worksheet in order.</summary>
    /// <returns>The sheets, in order.</returns>
    IReadOnlyList<EngineSheet> GetSheets();

    /// <summary>Reports the used range of a sheet.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <returns>The used range's A1 address.</returns>
    string GetUsedRange(string sheet);

    /// <summary>Adds a worksheet.</summary>
    /// <param name="name">The new sheet's name.</param>
    void AddSheet(string name);

    /// <summary>Renames a worksheet.</summary>
    /// <param name="name">The current name.</param>
    /// <param name="newName">The new name.</param>
    void RenameSheet(string name, string newName);

    /// <summary>Deletes a worksheet.</summary>
    /// <param name="name">The sheet's name.</param>
    void DeleteSheet(string name);

    /// <summary>Activates a worksheet — brings it to the front.</summary>
    /// <param name="name">The sheet's name.</param>
    void ActivateSheet(string name);

    /// <summary>Reports a sheet's freeze panes — the number of rows and columns frozen at the top-left.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <returns>The frozen panes; both counts zero when none are frozen.</returns>
    EngineFrozenPanes GetFrozenPanes(string sheet);

    /// <summary>Sets a sheet's freeze panes — freezes the given number of rows and columns at the top-left, or unfreezes when both are zero.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="rows">Rows to freeze at the top.</param>
    /// <param name="columns">Columns to freeze at the left.</param>
    void FreezePanes(string sheet, int rows, int columns);
}
