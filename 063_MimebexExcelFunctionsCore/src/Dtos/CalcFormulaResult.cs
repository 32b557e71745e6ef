namespace Mimebex.Excel.Functions.Core.Dtos;

/// <summary>
/// Represents the result of formula calculation.
/// </summary>
public record CalcFormulaResult(object? Value, string FormattedValue, bool IsArray, string Error = null);
