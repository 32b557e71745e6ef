/*
 * Immutable record holding one sheet name; records compare by that value.
 */
namespace Mimebex.XllExpress.Extensibility.Messages;

public sealed record ExcelSheetActivatedMessage(string SheetName);
