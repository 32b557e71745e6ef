using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.Rock;

/// <summary>
/// Empirical correlations for consolidated rock formation pore-volume compressibility.
/// </summary>
public static class RockCompressibility
{
    /// <summary>
    /// Estimates pore-volume compressibility for sandstones using Newman's correlation (1973).
    /// </summary>
    public static Compressibility ForSandstonesByNewman(Porosity porosity)
    {
        var compressibility = 0.0;
        RockBounds.NewmanPorosity.Validate(porosity.Fraction, $"{nameof(porosity)}.Fraction");

        var b = 0.00009732;
        var c = 0.699993;
        var d = 79.8181;
        // Form is b / (1 + c·d·φ)^(1/c) in 1/psi. Example: φ = 0.2 gives 12.174^(1/0.7) ≈ 35.53,
        // so the result is 9.732e-5 / 35.53 ≈ 2.74e-6 1/psi.
        compressibility = (b / Math.Pow(1 + c * d * porosity.Fraction, 1.0 / c));

        // A porosity inside NewmanPorosity can still throw here if the result leaves the rock
        // range.
        CompressibilityBounds.Rock.Validate(compressibility, "result");

        return Compressibility.From1PerPsi(compressibility);
    }

    /// <summary>
    /// Estimates pore-volume compressibility for limestones using Newman's correlation (1973).
    /// </summary>
    public static Compressibility ForLimestonesByNewman(Porosity porosity)
    {
        var compressibility = 0.0;
        RockBounds.NewmanPorosity.Validate(porosity.Fraction, $"{nameof(porosity)}.Fraction");

        var b = 0.853531;
        var c = 1.07538;
        var d = 2303040.0;
        // Example: φ = 0.1 gives a base of about 247,665. Raised to 1/1.07538 that is about
        // 103,700, so the result is ≈ 8.2e-6 1/psi.
        compressibility = (b / Math.Pow(1 + c * d * porosity.Fraction, 1.0 / c));

        CompressibilityBounds.Rock.Validate(compressibility, "result");

        return Compressibility.From1PerPsi(compressibility);
    }
}
