namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Validation bounds for saturations; porosity bounds live in
/// <see cref="PorosityBounds"/> and apply to rock void fractions.
/// </summary>
public static class SaturationBounds
{
    /// <summary>
    /// Saturation of any phase in [0, 1].
    /// </summary>
    public static readonly ScalarBounds Any = new(
        Name: "Saturation",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0);

    /// <summary>
    /// Oil saturation within a reservoir volume.
    /// </summary>
    public static readonly ScalarBounds Oil = new(
        Name: "Oil Saturation",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.1,
        OperationalMax: 0.8,
        Wider: Any);

    /// <summary>
    /// Water saturation within a reservoir volume.
    /// </summary>
    public static readonly ScalarBounds Water = new(
        Name: "Water Saturation",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.1,
        OperationalMax: 0.5,
        Wider: Any);

    /// <summary>
    /// Gas saturation within a reservoir volume.
    /// </summary>
    public static readonly ScalarBounds Gas = new(
        Name: "Gas Saturation",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.0,
        OperationalMax: 0.4,
        Wider: Any);

    /// <summary>
    /// Connate water saturation (irreducible wetting-phase floor, SPE monograph
    /// Table 7-1: Swc ranges 0.10-0.20 clean sands, 0.25-0.33 siltstones, 0.30-0.50
    /// shales); high-clay adjacent zones can run 0.5-0.7.
    /// </summary>
    public static readonly ScalarBounds Swc = new(
        Name: "Connate Water Saturation",
        Unit: "fraction",
        Min: 0.0,
        Max: 1.0,
        OperationalMin: 0.05,
        OperationalMax: 0.3,
        Wider: Water);
}
