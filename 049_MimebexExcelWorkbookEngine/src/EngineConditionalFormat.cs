/*
 * Pairs a range, held as text, with one conditional formatting rule.
 */
namespace Mimebex.Excel.WorkbookEngine;

public sealed record EngineConditionalFormat(string Range, EngineConditionalFormatRule Rule);
