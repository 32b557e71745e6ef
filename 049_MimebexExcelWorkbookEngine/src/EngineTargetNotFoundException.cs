namespace Mimebex.Excel.WorkbookEngine;

/// <summary>A sheet, range, chart, table or name that reaches nothing in the workbook — it reports an absence, not a refusal; the message says what is there instead.</summary>
public class EngineTargetNotFoundException(string message) : InvalidOperationException(message);
