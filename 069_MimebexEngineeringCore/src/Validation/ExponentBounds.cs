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
        Name: "Corey Exponent",
        Unit: "dimensionless",
        Min: Epsilon,
        Max: 20.0,
        OperationalMin: 1.0,
        OperationalMax: 6.0);

    /// <summary>
    /// Lomeland–Ebeltoft–Thomas exponents (L, E, T). Hard floor of 1e-15.
    /// </summary>
    public static readonly ScalarBounds LET = new(
        Name: "LET Parameter",
        Unit: "dimensionless",
        Min: Epsilon,
        Max: 100.0,
        OperationalMin: 0.5,
        OperationalMax: 8.0);
}
