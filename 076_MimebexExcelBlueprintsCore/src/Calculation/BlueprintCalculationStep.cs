namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>One executed cell in a blueprint calculation trace.</summary>
/// <param name="Order">Execution order.</param>
/// <param name="Address">Cell address, e.g. <c>Sheet1!B4</c>.</param>
/// <param name="Formula">The cell formula.</param>
/// <param name="CalculatedValue">Display value after execution.</param>
/// <param name="DependsOn">Cells read by the formula.</param>
public record BlueprintCalculationStep(
    int Order,
    string Address,
    string Formula,
    string CalculatedValue,
    IReadOnlyList<string> DependsOn);
