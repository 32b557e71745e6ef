/*
 * Immutable record placing one search match by sheet and address, with optional value and formula.
 */
namespace Mimebex.Excel.WorkbookEngine;

public sealed record EngineSearchHit(string Sheet, string Address, string? Value, string? Formula);
