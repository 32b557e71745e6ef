namespace Mimebex.Excel.WorkbookEngine;

/// <summary>
/// A defined name as the workbook readers report it. A workbook-scope name has a
/// null <c>Sheet</c>. <c>Formula</c> is the defined name's value as stored, without
/// the leading '='. <c>Visible</c> is false for names hidden from Excel's UI.
/// </summary>
public sealed record EngineName(
    string Name,
    string? Sheet,
    string? Formula,
    string? Comment,
    bool Visible);
