namespace Mimebex.Excel.WorkbookEngine;

/// <summary>An interactive Excel's visibility operations: hiding and showing rows, columns, and whole sheets.</summary>
public interface IEngineVisibility
{
    /// <summary>Hides or shows rows.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="startRow">The first row.</param>
    /// <param name="count">The number of rows.</param>
    /// <param name="hidden">Whether to hide them — otherwise show them.</param>
    void SetRowsHidden(string sheet, int startRow, int count, bool hidden);

    /// <summary>Hides or shows columns.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="startColumn">The first column.</param>
    /// <param name="count">The number of columns.</param>
    /// <param name="hidden">Whether to hide them — otherwise show them.</param>
    void SetColumnsHidden(string sheet, int startColumn, int count, bool hidden);

    /// <summary>Hides or shows a worksheet.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="hidden">Whether to hide it — otherwise show it.</param>
    void SetSheetHidden(string sheet, bool hidden);
}
