using Mimebex.Excel.Functions.Core.Dtos;

namespace Mimebex.Excel.Functions.Core;

/// <summary>Grouped function catalogue.</summary>
/// <param name="FunctionsByCategory">Function names keyed by category (e.g. "Financial", "Time Value of Money"). Keys are human-readable.</param>
/// <param name="TotalCount">Sum of function counts across all categories.</param>
public record FunctionListResult(Dictionary<string, List<string>> FunctionsByCategory, int TotalCount);
