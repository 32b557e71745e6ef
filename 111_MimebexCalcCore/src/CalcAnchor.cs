namespace Mimebex.Calc.Core;

/// <summary>Cell position (row, column) of the originating formula in the host workbook.</summary>
public sealed record CalcAnchor(int Row, int Column);
