namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// The reduced residual Helmholtz energy and its scaled first and second derivatives
/// with respect to density and temperature.
/// </summary>
/// <param name="Alpha">α — the reduced residual Helmholtz energy (dimensionless).</param>
/// <param name="RhoAlphaRho">ρ (∂α/∂ρ) — first density derivative of α.</param>
/// <param name="Rho2AlphaRhoRho">ρ² (∂²α/∂ρ²) — second density derivative of α.</param>
/// <param name="TAlphaT">T (∂α/∂T) — first temperature derivative of α.</param>
/// <param name="T2AlphaTT">T² (∂²α/∂T²) — second temperature derivative of α.</param>
/// <param name="RhoTAlphaRhoT">ρ T (∂²α/∂ρ∂T) — mixed density/temperature second derivative of α.</param>
public readonly record struct ResidualHelmholtz(
    double Alpha,
    double RhoAlphaRho,
    double Rho2AlphaRhoRho,
    double TAlphaT,
    double T2AlphaTT,
    double RhoTAlphaRhoT);
