namespace Mimebex.UnitsOfMeasure;

/// <summary>
/// Classifies a unit string for measured-value discovery.
/// </summary>
public sealed record UnitClassification(
    UnitVerdict Verdict,
    string? Text,
    string? Note)
{
    /// <summary>A non-unit classification with no payload.</summary>
    public static UnitClassification None() =>
        new(UnitVerdict.None, null, null);
}
