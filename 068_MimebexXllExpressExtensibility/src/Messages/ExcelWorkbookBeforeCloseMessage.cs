/*
 * Immutable record carrying a workbook name; two instances with equal names compare equal.
 */
namespace Mimebex.XllExpress.Extensibility.Messages;

public sealed record ExcelWorkbookBeforeCloseMessage(string WorkbookName);
