namespace Mimebex.Excel.Core;

/// <summary>
/// Metadata about an open workbook, independent of any Excel COM references.
/// </summary>
public record WorkbookInfo
{
    /// <summary>
    /// Workbook name including extension when available (for example <c>Book1.xlsx</c>).
    /// </summary>
    public string Name { get; init; } = "";

    /// <summary>
    /// Full path of the Excel file when the document is saved to disk; otherwise empty.
    /// </summary>
    public string Path { get; init; } = "";

    /// <summary>
    /// Whether this workbook is the active workbook in the Excel application.
    /// </summary>
    public bool IsActive { get; init; }

    /// <summary>
    /// Number of worksheets in the workbook.
    /// </summary>
    public int SheetCount { get; init; }

    /// <summary>
    /// Whether the workbook has no unsaved changes.
    /// </summary>
    public bool Saved { get; init; }

    /// <summary>
    /// Whether the workbook is open in read-only mode.
    /// </summary>
    public bool ReadOnly { get; init; }
}
