namespace Mimebex.Calc.Core;

/// <summary>One cell of a <see cref="CalcSheet"/>: its position, value and, for a formula cell, the formula text.</summary>
public sealed record CalcCellData(int Row, int Column, object? Value, string? Formula = null);
