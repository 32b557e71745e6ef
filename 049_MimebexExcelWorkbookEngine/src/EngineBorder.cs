namespace Mimebex.Excel.WorkbookEngine;

/// <summary>
/// A border on one edge of a cell. The Style/Weight pair carries what
/// Weight carries in the reader: line style and thickness. Only reported
/// when the edge is drawn.
/// </summary>
public sealed record EngineBorder(
    EngineLineStyle? Style = null,
    EngineBorderWeight? Weight = null,
    string? Color = null);
