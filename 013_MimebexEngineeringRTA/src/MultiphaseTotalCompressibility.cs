using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// The saturation-weighted total formation compressibility of a multiphase reservoir —
/// <c>c<sub>t</sub> = S<sub>o</sub>·c<sub>o</sub> + S<sub>g</sub>·c<sub>g</sub> + S<sub>w</sub>·c<sub>w</sub> + c<sub>f</sub></c>,
/// the compressibility a producing oil-gas-water reservoir shows.
/// </summary>
/// <remarks>
/// <para>
/// Unlike the gas-only <c>c<sub>t</sub> = c<sub>g</sub> + c<sub>f</sub></c> a dry-gas well history uses,
/// each fluid's compressibility enters weighted by its saturation, and the rock's is added unweighted.
/// The saturations must therefore sum to one within <see cref="SaturationSumTolerance"/>;
/// a construction whose saturations do not is refused.
/// </para>
/// </remarks>
public sealed class MultiphaseTotalCompressibility
{
    /// <summary>
    /// The largest deviation from exactly one the three saturations may carry and still count as
    /// summing to one — an absolute <c>1e-9</c>: a floor against float-rounding, not a physically
    /// meaningful blur band.
    /// </summary>
    public const double SaturationSumTolerance = 1e-9;

    // The typed boxes are kept for callers; their per-psi amounts are read once at construction
    // into the private fields the weighted sum uses.
    private MultiphaseTotalCompressibility(
        double oilSaturation, double gasSaturation, double waterSaturation,
        Compressibility oilCompressibility, Compressibility gasCompressibility, Compressibility waterCompressibility,
        Compressibility rockCompressibility)
    {
        // Saturations are kept exactly as given, not renormalised, so their sum may sit up to
        // SaturationSumTolerance away from one.
        OilSaturation = oilSaturation;
        GasSaturation = gasSaturation;
        WaterSaturation = waterSaturation;
        OilCompressibility = oilCompressibility;
        GasCompressibility = gasCompressibility;
        WaterCompressibility = waterCompressibility;
        RockCompressibility = rockCompressibility;
        // PerPsi is read once here, so both the stored total and every
        // TotalCompressibilityPerPsiWithGas call use these amounts. For example, So 0.6, Sg 0.1,
        // Sw 0.3 with co 1e-5, cg 2e-4, cw 3e-6 and cf 4e-6 give 6e-6 + 2e-5 + 9e-7 + 4e-6 =
        // 3.09e-5 psi⁻¹.
        _oilCompressibilityPerPsi = oilCompressibility.PerPsi();
        _gasCompressibilityPerPsi = gasCompressibility.PerPsi();
        _waterCompressibilityPerPsi = waterCompressibility.PerPsi();
        _rockCompressibilityPerPsi = rockCompressibility.PerPsi();

        // The weighted sum with the construction's own gas compressibility.
        TotalCompressibilityPerPsi = Weighted(_gasCompressibilityPerPsi);
    }

    /// <summary>
    /// Blends the three fluid contributions and the rock by the given saturations.
    /// </summary>
    /// <param name="oilSaturation">The oil saturation <c>S<sub>o</sub></c>.</param>
    /// <param name="gasSaturation">The gas saturation <c>S<sub>g</sub></c>.</param>
    /// <param name="waterSaturation">The water saturation <c>S<sub>w</sub></c>.</param>
    /// <param name="oilCompressibility">The oil's compressibility <c>c<sub>o</sub></c>.</param>
    /// <param name="gasCompressibility">The gas's compressibility <c>c<sub>g</sub></c>.</param>
    /// <param name="waterCompressibility">The water's compressibility <c>c<sub>w</sub></c>.</param>
    /// <param name="rockCompressibility">The rock's compressibility <c>c<sub>f</sub></c>.</param>
    /// <returns>The validated total compressibility.</returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown when a compressibility is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Thrown when a saturation fails its bounds, or when a compressibility
    /// contribution is non-finite or less than zero.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Thrown when the three saturations do not sum to one within <see cref="SaturationSumTolerance"/>.
    /// </exception>
    public static MultiphaseTotalCompressibility FromSaturations(
        double oilSaturation, double gasSaturation, double waterSaturation,
        Compressibility oilCompressibility, Compressibility gasCompressibility,
        Compressibility waterCompressibility, Compressibility rockCompressibility)
    {
        // These run before anything calls PerPsi, so a null box is reported as
        // ArgumentNullException under its own name.
        ArgumentNullException.ThrowIfNull(oilCompressibility);
        ArgumentNullException.ThrowIfNull(gasCompressibility);
        ArgumentNullException.ThrowIfNull(waterCompressibility);
        ArgumentNullException.ThrowIfNull(rockCompressibility);

        // Each fraction gates through its own bound first, before the sum is checked.
        SaturationBounds.Oil.Validate(oilSaturation, nameof(oilSaturation));
        SaturationBounds.Gas.Validate(gasSaturation, nameof(gasSaturation));
        SaturationBounds.Water.Validate(waterSaturation, nameof(waterSaturation));

        // A floor against float-rounding on a sum of exact inputs.
        double saturationSum = oilSaturation + gasSaturation + waterSaturation;
        // The tolerance is absolute, not relative. 0.2 + 0.3 + 0.5 may land a rounding step off
        // 1.0 and still passes, while 0.2 + 0.3 + 0.49 = 0.99 is refused. Whichever saturation is
        // off, the exception names oilSaturation for the set.
        if (Math.Abs(saturationSum - 1.0) > SaturationSumTolerance)
            throw new ArgumentException(
                $"The saturations must sum to one within {SaturationSumTolerance:E1}; " +
                $"got {oilSaturation} + {gasSaturation} + {waterSaturation} = {saturationSum}.",
                nameof(oilSaturation));

        // Each box's amount must be finite and non-negative; an exact 0 passes, a positive amount
        // is further checked against the general compressibility bound.
        ValidateContribution(oilCompressibility, nameof(oilCompressibility));
        // Each box is checked separately, and the first failing one throws with its own parameter
        // name.
        ValidateContribution(gasCompressibility, nameof(gasCompressibility));
        ValidateContribution(waterCompressibility, nameof(waterCompressibility));
        ValidateContribution(rockCompressibility, nameof(rockCompressibility));

        // The constructor checks nothing itself, so this factory's checks are the only gate before
        // an instance exists.
        return new MultiphaseTotalCompressibility(
            oilSaturation, gasSaturation, waterSaturation,
            oilCompressibility, gasCompressibility, waterCompressibility,
            rockCompressibility);
    }

    /// <summary>The oil saturation <c>S<sub>o</sub></c>, as given.</summary>
    public double OilSaturation { get; }

    /// <summary>The gas saturation <c>S<sub>g</sub></c>, as given.</summary>
    public double GasSaturation { get; }

    /// <summary>The water saturation <c>S<sub>w</sub></c>, as given.</summary>
    public double WaterSaturation { get; }

    /// <summary>The oil's compressibility <c>c<sub>o</sub></c>.</summary>
    public Compressibility OilCompressibility { get; }

    /// <summary>The gas's compressibility <c>c<sub>g</sub></c>.</summary>
    public Compressibility GasCompressibility { get; }

    /// <summary>The water's compressibility <c>c<sub>w</sub></c>.</summary>
    public Compressibility WaterCompressibility { get; }

    /// <summary>The rock's compressibility <c>c<sub>f</sub></c>.</summary>
    public Compressibility RockCompressibility { get; }

    /// <summary>
    /// The total <c>c<sub>t</sub> = S<sub>o</sub>·c<sub>o</sub> + S<sub>g</sub>·c<sub>g</sub> + S<sub>w</sub>·c<sub>w</sub> + c<sub>f</sub></c>
    /// using the construction's own gas compressibility; see <see cref="TotalCompressibilityPerPsiWithGas"/>
    /// for a substituted gas term.
    /// </summary>
    public double TotalCompressibilityPerPsi { get; }

    /// <summary>
    /// The reservoir composite under <paramref name="gasCompressibilityPerPsi"/> instead of the construction's own
    /// <see cref="GasCompressibility"/>: the same saturation weighting with that one term substituted, the
    /// saturations and the other three boxes unchanged.
    /// </summary>
    /// <param name="gasCompressibilityPerPsi">The substituted gas term, in <c>psi⁻¹</c>.</param>
    /// <returns>The composite <c>S<sub>o</sub>·c<sub>o</sub> + S<sub>g</sub>·c<sub>g</sub> + S<sub>w</sub>·c<sub>w</sub> + c<sub>f</sub></c> with that gas term.</returns>
    public double TotalCompressibilityPerPsiWithGas(double gasCompressibilityPerPsi) => Weighted(gasCompressibilityPerPsi);

    // Per-psi amounts read at construction for the weighted sum only, not per-box accessors.
    private readonly double _oilCompressibilityPerPsi;
    /// <summary>
    /// The stored gas amount feeds only the constructor's total. TotalCompressibilityPerPsiWithGas
    /// uses its argument in its place.
    /// </summary>
    private readonly double _gasCompressibilityPerPsi;
    private readonly double _waterCompressibilityPerPsi;
    private readonly double _rockCompressibilityPerPsi;

    /// <summary>
    /// The weighted sum with <paramref name="gasCompressibilityPerPsi"/> in the gas's slot, added to the rock's.
    /// </summary>
    /// <param name="gasCompressibilityPerPsi">The gas's compressibility, in <c>psi⁻¹</c>.</param>
    /// <returns>The weighted sum in <c>psi⁻¹</c>.</returns>
    private double Weighted(double gasCompressibilityPerPsi) =>
        OilSaturation * _oilCompressibilityPerPsi
        + GasSaturation * gasCompressibilityPerPsi
        + WaterSaturation * _waterCompressibilityPerPsi
        + _rockCompressibilityPerPsi;

    // Checks one fluid's (or the rock's) contribution: finite and non-negative, with a positive amount
    // also checked against the general compressibility bound.
    internal static void ValidateContribution(Compressibility compressibility, string paramName)
    {
        // The amount is read once, and the same value is used for both the sign check and the
        // bound check.
        double perPsi = compressibility.PerPsi();
        // IsFinite must come first because every comparison with NaN is false, so the < 0.0 test
        // alone would let NaN through. It also refuses either infinity.
        if (!double.IsFinite(perPsi) || perPsi < 0.0)
            throw new ArgumentOutOfRangeException(paramName, perPsi,
                "A compressibility contribution must be finite and non-negative.");

        // An exact zero skips CompressibilityBounds.Any entirely, so a zero contribution is
        // accepted whatever that bound's own range is. Only strictly positive amounts reach it.
        if (perPsi > 0.0)
            CompressibilityBounds.Any.Validate(perPsi);
    }
}
