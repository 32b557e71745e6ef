/*
 * Records a sheet's selection with an optional value and error, plus frozen-pane row and column
 * counts.
 */
namespace Mimebex.Excel.WorkbookEngine;

public sealed record EngineSelection(string Sheet, string ActiveCell, string SelectedRange, object? Value, string? Error);

public sealed record EngineFrozenPanes(int Rows, int Columns);
