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
        name: "Relative Permeability",
        unit: "dimensionless",
        min: 0.0,
        max: 1.0);

    /// <summary>
    /// Identical [0, 1] bound under an endpoint-specific name, with
    /// <see cref="Any"/> as its parent.
    /// </summary>
    public static readonly ScalarBounds Endpoint = new(
        name: "Relative Permeability Endpoint",
        unit: "dimensionless",
        min: 0.0,
        max: 1.0,
        parent: Any);

    public static readonly ScalarBounds ViscosityRatio = new(
        name: "Viscosity Ratio",
        unit: "dimensionless",
        min: 0.1,
        max: 1000.0,
        typicalMin: 0.5,
        typicalMax: 100.0);

    public static readonly ScalarBounds EndpointFraction = new(
        name: "Endpoint Fraction",
        unit: "fraction",
        min: 0.5,
        max: 1.0,
        typicalMin: 0.9,
        typicalMax: 1.0);
}
