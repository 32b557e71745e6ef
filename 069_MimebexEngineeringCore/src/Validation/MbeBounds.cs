/*
 * Holds ScalarBounds limits for material-balance and aquifer inputs, each a hard range with a
 * narrower second pair inside it. AquiferPorosity also passes PorosityBounds.Rock as its wider
 * bound.
 */
namespace Mimebex.Engineering.Core.Validation;

public static class MbeBounds
{
    public static readonly ScalarBounds OriginalOilInPlace = new(
        "Original Oil In Place", "STB", 1e5, 1e9, 1e6, 2e8);
    public static readonly ScalarBounds CumulativeGasProduction = new(
        "Cumulative Gas Production", "scf", 1e8, 5e11, 1e9, 2e11);
    public static readonly ScalarBounds CumulativeOilProduction = new(
        "Cumulative Oil Production", "STB", 1e4, 2e8, 1e5, 5e7);
    /// <summary>
    /// Zero lies inside both pairs, so a case with no water influx also falls within the narrower
    /// range.
    /// </summary>
    public static readonly ScalarBounds WaterInfluxVolume = new(
        "Water Influx Volume", "bbl", 0, 1e9, 0, 2e7);
    public static readonly ScalarBounds GasCapRatio = new(
        "Gas Cap Ratio", "-", 0, 2, 0, 1);
    /// <summary>
    /// The range covers 0 to 360 in the unit "dega", so a full circle is accepted; the narrower
    /// pair starts at 30.
    /// </summary>
    public static readonly ScalarBounds EncroachmentAngle = new(
        "Encroachment Angle", "dega", 0, 360, 30, 360);
    public static readonly ScalarBounds DimensionlessTime = new(
        "VEH Dimensionless Time", "-", 1e-4, 500, 1e-2, 100);
    public static readonly ScalarBounds DimensionlessAquiferRadius = new(
        "VEH Dimensionless Aquifer Radius", "-", 1.5, 20, 2, 10);
    public static readonly ScalarBounds AquiferRadius = new(
        "Aquifer Radius", "ft", 1.0, 1e6, 2e3, 5e4);
    public static readonly ScalarBounds AquiferPorosity = new(
        "Aquifer Porosity", "fraction", 1e-3, 0.45, 0.05, 0.3, PorosityBounds.Rock);
    public static readonly ScalarBounds EffectiveCompressibility = new(
        "Geopressured Effective Compressibility", "1/psi", 0, 1e-4, 1e-6, 1e-5);
}
