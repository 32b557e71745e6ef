namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Typical bounds shared across relative-permeability correlations.
/// </summary>
/// <remarks>
/// Relative permeability is bounded to [0, 1] by definition. <see cref="Endpoint"/>
/// applies the same bound under an endpoint-specific name and checks against
/// <see cref="Any"/> first.
/// </remarks>
public static class RelPermBounds
{
    /// <summary>
    /// Strict [0, 1] dimensionless bound.
    /// </summary>
    public static readonly ScalarBounds Any = new(
        Name: "Relative Permeability",
        Unit: "dimensionless",
        Min: 0.0,
        Max: 1.0);

    /// <summary>
    /// Identical [0, 1] bound under an endpoint-specific name, with
    /// <see cref="Any"/> as its parent.
    /// </summary>
    public static readonly ScalarBounds Endpoint = new(
        Name: "Relative Permeability Endpoint",
        Unit: "dimensionless",
        Min: 0.0,
        Max: 1.0,
        Wider: Any);

    public static readonly ScalarBounds ViscosityRatio = new(
        Name: "Viscosity Ratio",
        Unit: "dimensionless",
        Min: 0.1,
        Max: 1000.0,
        OperationalMin: 0.5,
        OperationalMax: 100.0);

    public static readonly ScalarBounds EndpointFraction = new(
        Name: "Endpoint Fraction",
        Unit: "fraction",
        Min: 0.5,
        Max: 1.0,
        OperationalMin: 0.9,
        OperationalMax: 1.0);
}
