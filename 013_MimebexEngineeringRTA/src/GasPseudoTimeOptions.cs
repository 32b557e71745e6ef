using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Gas;

namespace Mimebex.Engineering.RTA;

// Compressibility used inside the pseudo-time relation: either a measured constant total
// compressibility, or one built from saturations, rock and water compressibility plus the gas term.
public sealed class GasPseudoTimeOptions
{
    public const double RelativeTolerance = 1e-8;

    public const int MaximumIterations = 100;

    /// <summary>
    /// Exactly one of these is set, because each factory passes one and null for the other.
    /// TotalCompressibility's null-forgiving access relies on this.
    /// </summary>
    private readonly Compressibility? _constantTotalCompressibility;
    private readonly MultiphaseTotalCompressibility? _multiphaseTotalCompressibility;

    private GasPseudoTimeOptions(
        Compressibility? constantTotalCompressibility,
        MultiphaseTotalCompressibility? multiphaseTotalCompressibility)
    {
        _constantTotalCompressibility = constantTotalCompressibility;
        _multiphaseTotalCompressibility = multiphaseTotalCompressibility;
    }

    public static GasPseudoTimeOptions ConstantTotalCompressibility(Compressibility totalCompressibility)
    {
        ArgumentNullException.ThrowIfNull(totalCompressibility);

        CompressibilityBounds.Any.Validate(totalCompressibility.PerPsi(), "totalCompressibility.PerPsi()");

        return new GasPseudoTimeOptions(totalCompressibility, null);
    }

    public static GasPseudoTimeOptions FromPvt(
        Compressibility rockCompressibility,
        Compressibility waterCompressibility,
        double waterSaturation)
    {
        ArgumentNullException.ThrowIfNull(rockCompressibility);
        ArgumentNullException.ThrowIfNull(waterCompressibility);

        MultiphaseTotalCompressibility.ValidateContribution(rockCompressibility, nameof(rockCompressibility));
        MultiphaseTotalCompressibility.ValidateContribution(waterCompressibility, nameof(waterCompressibility));

        if (!double.IsFinite(waterSaturation) || waterSaturation < 0d || waterSaturation > 1d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(waterSaturation),
                waterSaturation,
                "Water saturation must be a fraction between zero and one.");
        }

        // Saturations sum to one with no oil. The non-water fraction is gas; its compressibility
        // is held at zero here and substituted per pressure below, where it is weighted by that
        // gas saturation, so ct = (1 − Sw)·cg(p) + Sw·cw + cf.
        var multiphase = MultiphaseTotalCompressibility.FromSaturations(
            gasSaturation: 1d - waterSaturation,
            oilSaturation: 0d,
            waterSaturation: waterSaturation,
            gasCompressibility: Compressibility.From1PerPsi(0d),
            oilCompressibility: Compressibility.From1PerPsi(0d),
            waterCompressibility: waterCompressibility,
            rockCompressibility: rockCompressibility);

        return new GasPseudoTimeOptions(null, multiphase);
    }

    internal double TotalCompressibility(double pressure, GasPvtSurface surface)
    {
        if (_constantTotalCompressibility is { } constant)
        {
            return constant.PerPsi();
        }

        // Gas compressibility depends on pressure, so this path is evaluated on every call. The
        // constant path ignores both pressure and surface.
        double gasCompressibility = GasPseudoTimeSolver.GasCompressibility(pressure, surface);

        return _multiphaseTotalCompressibility!.TotalCompressibilityPerPsiWithGas(gasCompressibility);
    }
}
