namespace Mimebex.Excel.WorkbookEngine;

/// <summary>
/// A cell's comment: one author's note attached to one cell. Threaded
/// comments read back with their replies folded into Content in posting
/// order, so one attachment is one EngineNote however the file stores it.
/// </summary>
public sealed record EngineNote(string Cell, string Content, string Author);
