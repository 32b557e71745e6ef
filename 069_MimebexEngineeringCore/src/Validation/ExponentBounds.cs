namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Typical bounds for dimensionless exponents used in relative-permeability
/// correlations of the Corey and LET families.
/// </summary>
public static class ExponentBounds
{
    private const double Epsilon = 1e-15;

    /// <summary>
    /// Corey exponent. Hard floor of 1e-15 (exponents cannot be zero or
    /// negative).
    /// </summary>
    public static readonly ScalarBounds Corey = new(
        name: "Corey Exponent",
        unit: "dimensionless",
        min: Epsilon,
        max: 20.0,
        typicalMin: 1.0,
        typicalMax: 6.0);

    /// <summary>
    /// Lomeland–Ebeltoft–Thomas exponents (L, E, T). Hard floor of 1e-15.
    /// </summary>
    public static readonly ScalarBounds LET = new(
        name: "LET Parameter",
        unit: "dimensionless",
        min: Epsilon,
        max: 100.0,
        typicalMin: 0.5,
        typicalMax: 8.0);
}
