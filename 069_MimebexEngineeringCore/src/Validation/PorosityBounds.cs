namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Validation bounds for porosity (bulk volume fraction that is pore space; distinct
/// from <see cref="SaturationBounds"/>, which applies to pore-volume fractions).
/// </summary>
public static class PorosityBounds
{
    // Smallest positive value accepted where zero is excluded.
    private const double Epsilon = 1e-15;

    /// <summary>
    /// Porosity accepting zero values.
    /// </summary>
    public static readonly ScalarBounds Any = new(
        Name: "Porosity",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0);

    /// <summary>
    /// Porosity strictly greater than zero and strictly less than one. Use for
    /// POR-consuming primitives that divide by porosity.
    /// </summary>
    public static readonly ScalarBounds Positive = Any with
    {
        Min = Epsilon,
        Max = 1.0 - Epsilon,
        Parent = Any,
    };

    /// <summary>Reservoir rock porosity.</summary>
    public static readonly ScalarBounds Rock = new(
        Name: "Rock Porosity",
        Unit: "fraction",
        Min: 0.0,
        Max: 0.45,
        OperationalMin: 0.05,
        OperationalMax: 0.30,
        Wider: Any);
}
