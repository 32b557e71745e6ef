namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Validation bounds for rock properties, plus Newman correlation parameters.
/// </summary>
public static class RockBounds
{
    /// <summary>
    /// Rock porosity (same bounds as <see cref="PorosityBounds.Rock"/>).
    /// </summary>
    public static readonly ScalarBounds Porosity = PorosityBounds.Rock;

    /// <summary>
    /// Newman (1973) calibrated-porosity ratio for clean sandstones.
    /// </summary>
    public static readonly ScalarBounds NewmanPorosity = new(
        Name: "Newman Porosity",
        Unit: "fraction",
        Min: 0.02,
        Max: 0.45,
        OperationalMin: 0.05,
        OperationalMax: 0.30,
        Wider: PorosityBounds.Rock);
}
