/*
 * Record wrapping the Excel-DNA IRibbonUI instance supplied at construction.
 */
using ExcelDna.Integration.CustomUI;

namespace Mimebex.XllExpress.Extensibility.Messages;

public sealed record RibbonOnLoadMessage(IRibbonUI RibbonUI);
