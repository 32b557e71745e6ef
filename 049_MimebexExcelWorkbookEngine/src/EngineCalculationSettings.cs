namespace Mimebex.Excel.WorkbookEngine;

/// <summary>A workbook's calculation settings — the recalculation mode, the iterative-calculation switch, and how many iterations/how small a change counts as settled when iterating.</summary>
public sealed record EngineCalculationSettings(EngineCalculationMode Mode, bool Iterate, int MaxIterations, double MaxChange);
