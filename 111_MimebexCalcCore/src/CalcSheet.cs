/*
 * Pairs a sheet name with its read-only list of cells.
 */
namespace Mimebex.Calc.Core;

public sealed record CalcSheet(string Name, IReadOnlyList<CalcCellData> Cells);
