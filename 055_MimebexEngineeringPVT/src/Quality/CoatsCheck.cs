namespace Mimebex.Engineering.PVT.Quality;

/// <summary>
/// Values are numbered 0 to 4 in declaration order, so reordering changes any stored numeric
/// values.
/// </summary>
/// <remarks>The independent Coats thermodynamic-consistency identities <c>I₁</c>-<c>I₅</c>, each
/// reported pass/fail.</remarks>
public enum CoatsCheck
{
    /// <summary><c>I₁</c>, primary: <c>(Bg − Rv·Bo) · ∂Rs/∂p > ∂Bo/∂p · (1 − Rv·Rs)</c>.</summary>
    SaturatedOilCompressibility,

    /// <summary><c>I₂</c>, primary: <c>(Bo − Rs·Bg) · ∂Rv/∂p > ∂Bg/∂p · (1 − Rv·Rs)</c>.</summary>
    SaturatedGasCompressibility,

    /// <summary><c>I₃</c>: <c>Rs · Rv &lt; 1</c>.</summary>
    DissolvedRatioProduct,

    /// <summary><c>I₄</c>: <c>Bg − Rv·Bo &gt; 0</c>.</summary>
    PositiveFreeGas,

    /// <summary><c>I₅</c>: <c>Bo − Rs·Bg &gt; 0</c>.</summary>
    PositiveFreeOil,
}
