namespace Mimebex.Engineering.PVT.Quality;

/// <summary>
/// Values are numbered 0 to 4 in declaration order, so reordering changes any stored numeric
/// values.
/// </summary>
public enum CoatsCheck
{
    SaturatedOilCompressibility,
    SaturatedGasCompressibility,
    DissolvedRatioProduct,
    PositiveFreeGas,
    PositiveFreeOil
}
