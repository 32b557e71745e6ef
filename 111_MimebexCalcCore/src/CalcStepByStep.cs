/*
 * Records holding step-by-step calculation output: values by name, per-step traces, formatted text
 * and errors. Success means the error list is empty.
 */
namespace Mimebex.Calc.Core;

public record CalcStepByStepResult(
    Dictionary<string, object?> Values,
    List<StepTrace> Trace,
    string Formatted,
    List<string> Errors)
{
    public bool Success => Errors.Count == 0;
}

public record StepTrace(
    string Name,
    StepType Type,
    string? Formula,
    string? Resolved,
    object? Value);

public record CalcStepDefinition(
    string Name,
    string? Expression,
    StepType Type)
{
    public object? Value { get; init; }
    public string? ResolvedExpression { get; init; }
    public string? Error { get; init; }
    /// <summary>
    /// For example, "x_total" becomes "total", while "a_" is kept whole.
    /// </summary>
    public string DisplayName => Name.Length > 2 && Name[1] == '_' ? Name[2..] : Name;
}
