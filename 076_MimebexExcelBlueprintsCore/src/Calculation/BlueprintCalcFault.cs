namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>
/// One thrown failure the evaluator absorbed rather than propagated — the error text together with the
/// exception itself. Callers that need other wording recover it through
/// <see cref="BlueprintCalculationResult.WithFaultText"/>; the exception travels in
/// <see cref="BlueprintCalculationResult.Faults"/>, out of any JSON surface.
/// </summary>
/// <param name="Error">The human-readable problem as blueprint diagnostics carry it.</param>
/// <param name="Exception">The exception raised there.</param>
public sealed record BlueprintCalcFault(string Error, Exception Exception);
