using System;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// The capillary-number dependence of residual oil saturation: Sor falls monotonically from the
/// high-IFT waterflood residual (low Nc) to the miscible-limit residual (high Nc).
/// </summary>
public static class ResidualOilSaturation
{
    /// <summary>Below this Nc the trapped phase is effectively immobile — the transition's left
    /// anchor. Falls back to the waterflood residual.</summary>
    public const double DefaultOnsetNc = 1.0e-5;

    /// <summary>Above this Nc the trapped phase is fully mobile — the transition's right anchor.
    /// Falls back to the miscible-limit residual.</summary>
    public const double DefaultTotalNc = 1.0e-2;

    /// <summary>Residual oil saturation against capillary number: the waterflood residual at or
    /// below the onset Nc, the miscible residual at or above the total Nc, and a linear
    /// interpolation in log10 Nc between the two anchors. The caller may pass site-specific
    /// residuals and anchors.</summary>
    public static double ByStegemeier(double capillaryNumber, double waterfloodResidual, double miscibleResidual = 0.0,
        double onsetCapillaryNumber = DefaultOnsetNc, double totalCapillaryNumber = DefaultTotalNc)
    {
        ChemicalBounds.CapillaryNumber.Validate(capillaryNumber, nameof(capillaryNumber));
        ChemicalBounds.ResidualOil.Validate(waterfloodResidual, nameof(waterfloodResidual));
        ChemicalBounds.ResidualOil.Validate(miscibleResidual, nameof(miscibleResidual));
        ChemicalBounds.CapillaryNumber.Validate(onsetCapillaryNumber, nameof(onsetCapillaryNumber));
        ChemicalBounds.CapillaryNumber.Validate(totalCapillaryNumber, nameof(totalCapillaryNumber));
        // Keeping the miscible residual no larger than the waterflood residual makes the curve
        // non-increasing in Nc.
        if (miscibleResidual > waterfloodResidual)
        {
            throw new ArgumentOutOfRangeException(nameof(miscibleResidual), miscibleResidual,
                $"Miscible residual ({miscibleResidual}) must not exceed waterflood residual ({waterfloodResidual}).");
        }
        // The capillary-number bound admits zero, but Log10(0) is negative infinity. The onset
        // anchor must be strictly positive for the interpolation.
        if (onsetCapillaryNumber <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(onsetCapillaryNumber), onsetCapillaryNumber,
                "Onset capillary number must be positive.");
        }
        // Equal anchors would make the log-span denominator zero.
        if (totalCapillaryNumber <= onsetCapillaryNumber)
        {
            throw new ArgumentOutOfRangeException(nameof(totalCapillaryNumber), totalCapillaryNumber,
                $"Total capillary number ({totalCapillaryNumber}) must exceed onset ({onsetCapillaryNumber}).");
        }

        // The anchors are inclusive. Nc = 0 returns here, so Log10 below never sees zero.
        if (capillaryNumber <= onsetCapillaryNumber)
        {
            return waterfloodResidual;
        }
        if (capillaryNumber >= totalCapillaryNumber)
        {
            return miscibleResidual;
        }

        // At this point t lies strictly between 0 and 1. For example, onset 1e-5, total 1e-2 and
        // Nc 1e-4 give t = 1/3; a waterflood residual of 0.3 and a miscible residual of 0 then
        // give Sor = 0.2.
        double t = (System.Math.Log10(capillaryNumber) - System.Math.Log10(onsetCapillaryNumber))
                 / (System.Math.Log10(totalCapillaryNumber) - System.Math.Log10(onsetCapillaryNumber));
        return waterfloodResidual + ((miscibleResidual - waterfloodResidual) * t);
    }
}
