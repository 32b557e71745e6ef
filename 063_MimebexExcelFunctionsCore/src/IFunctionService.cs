using Mimebex.Excel.Functions.Core.Dtos;
using Mimebex.Operations.Core;

namespace Mimebex.Excel.Functions.Core;

/// <summary>
/// Provides functionality for discovering and calculating Excel functions.
/// </summary>
public interface IFunctionService
{
    /// <summary>
    /// Calculates the result of a specific function with the provided arguments.
    /// </summary>
    /// <param name="functionName">The name of the Excel function to calculate.</param>
    /// <param name="parameters">The parameters required to build the formula.</param>
    /// <param name="ct">Cancellation token for the operation.</param>
    /// <returns>A result containing the formatted function calculation, error, and array information.</returns>
    Task<Result<CalcFormulaResult>> CalculateFunction(
        string functionName,
        Dictionary<string, object> parameters,
        CancellationToken ct = default);

    /// <summary>
    /// Calculates the result of a formula.
    /// </summary>
    /// <param name="formula">The formula.</param>
    /// <param name="ct">Cancellation token for the operation.</param>
    /// <returns>A result containing the formatted function calculation, error, and array information.</returns>
    Task<Result<CalcFormulaResult>> CalculateFormula(
        string formula,
        CancellationToken ct = default);
}
