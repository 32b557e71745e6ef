namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// Result of a saturation property calculation. Fluids without a well-defined
/// binary (K,H) or (p,y) formulation leave <see cref="Refusal"/> non-null and
/// <see cref="K"/> null — this is a typed refusal, never a silent default.
/// </summary>
/// <param name="T">Saturation temperature [K].</param>
/// <param name="P">Saturation pressure [Pa].</param>
/// <param name="x">Saturated-liquid mole fractions; null when refused.</param>
/// <param name="y">Saturated-vapour mole fractions (= x for a single component); null when refused.</param>
/// <param name="K">Equilibrium ratios K_i=y_i/x_i; null when refused.</param>
/// <param name="Converged">True when the current solve/refusal flow completed successfully.</param>
/// <param name="Iterations">Iterations consumed, 0 for analytical shortcuts.</param>
/// <param name="Branch">Numerical saturation contract branch.</param>
public readonly record struct SaturationResult(
    double T,
    double P,
    double[]? x,
    double[]? y,
    double[]? K,
    bool Converged,
    int Iterations,
    SaturationBranch Branch = SaturationBranch.Unknown)
{
    /// <summary>
    /// Compatibility result for fluids whose saturation K-values are not
    /// uniquely determined by the T/P flash contract.
    /// </summary>
    public string? Refusal { get; init; }
}

/// <summary>
/// Saturation pressure result paired with the requested isotherm branch.
/// Saturation contract: (T,x+|) bubble branch and (T,y+|) dew branch.
/// </summary>
public readonly record struct SaturationPressureResult(
    double T,
    double P,
    SaturationKind Kind,
    SaturationResult Saturation)
{
    /// <summary>
    /// Top-level T and P are copied from the saturation result, so they always match it.
    /// </summary>
    public static SaturationPressureResult From(SaturationResult saturation, SaturationKind kind) => new(
        T: saturation.T,
        P: saturation.P,
        Kind: kind,
        Saturation: saturation);

    /// <summary>
    /// These properties forward to Saturation. Refusal is not forwarded and must be read from
    /// Saturation.Refusal.
    /// </summary>
    public bool Converged => Saturation.Converged;

    public int Iterations => Saturation.Iterations;

    public SaturationBranch Branch => Saturation.Branch;
}
