namespace Mimebex.UnitsOfMeasure;

/// <summary>
/// Declares a unit token that should not be resolved as a unit.
/// </summary>
public sealed record UnitExemption(string Text, string Category, string Reason);
