namespace Mimebex.Engineering.PVT.Quality;

/// <summary>
/// All inputs to the Coats identity checks at one point: the four saturated-oil/gas values and
/// their four pressure derivatives. <c>CoatsPvtConsistency.Check</c> takes one of these; a
/// tabulated set builds one per node of each interval.
/// </summary>
/// <param name="Bo">Saturated oil formation volume factor.</param>
/// <param name="Bg">Gas formation volume factor.</param>
/// <param name="Rs">Solution gas-oil ratio.</param>
/// <param name="Rv">Vaporized oil-gas ratio; 0 when untracked.</param>
/// <param name="DBoDp">∂Bo/∂p.</param>
/// <param name="DBgDp">∂Bg/∂p.</param>
/// <param name="DRsDp">∂Rs/∂p.</param>
/// <param name="DRvDp">∂Rv/∂p.</param>
public readonly record struct CoatsSaturatedState(
    double Bo,
    double Bg,
    double Rs,
    double Rv,
    double DBoDp,
    double DBgDp,
    double DRsDp,
    double DRvDp);
