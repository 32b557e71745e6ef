/*
 * Immutable record holding one workbook name, with value-based equality on it.
 */
namespace Mimebex.XllExpress.Extensibility.Messages;

public sealed record ExcelWorkbookActivatedMessage(string WorkbookName);
