namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for molar fraction inputs to mixing rules.
/// </summary>
public static class FractionBounds
{
    /// <summary>
    /// Mole fraction of a blend component in [0, 1].
    /// </summary>
    public static readonly ScalarBounds Mole = new(
        Name: "Mole Fraction",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.0,
        OperationalMax: 0.15);
}
