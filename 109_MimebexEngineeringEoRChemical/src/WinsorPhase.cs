using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// The Winsor phase classifier: Type I below the Type III salinity window, Type III inside it
/// (the ultralow-IFT optimum), and Type II above it.
/// </summary>
public static class WinsorPhase
{
    /// <summary>Classify a salinity against a Type III window given by its lower and upper
    /// salinities. Below the window is Type I, above it Type II, and the window itself, edges
    /// included, is Type III.</summary>
    public static WinsorType Classify(Salinity salinity, Salinity typeIiiLower, Salinity typeIiiUpper)
    {
        SalinityBounds.Any.Validate(salinity, nameof(salinity));
        SalinityBounds.Any.Validate(typeIiiLower, nameof(typeIiiLower));
        SalinityBounds.Any.Validate(typeIiiUpper, nameof(typeIiiUpper));

        double phase = salinity.Percent;
        double lower = typeIiiLower.Percent;
        double upper = typeIiiUpper.Percent;
        // Equal edges collapse the window to a single salinity, which classifies as Type III.
        if (upper < lower)
        {
            throw new ArgumentOutOfRangeException(nameof(typeIiiUpper), upper,
                $"Type III upper salinity ({upper} %) must be at least the lower limit ({lower} %).");
        }
        // Both edges count as Type III: only a salinity strictly below the lower edge is Type I,
        // and only one strictly above the upper edge is Type II.
        if (phase < lower)
        {
            return WinsorType.I;
        }
        if (phase > upper)
        {
            return WinsorType.II;
        }
        return WinsorType.III;
    }

    /// <summary>Classify a salinity against a Type III window centred on the optimal salinity
    /// with the given half-width (in percent salinity). A half-width that would push the lower
    /// edge below 0 % is refused.</summary>
    public static WinsorType ClassifyFromOptimum(Salinity salinity, Salinity optimalSalinity, double typeIiiHalfWidthPercent)
    {
        SalinityBounds.Any.Validate(salinity, nameof(salinity));
        SalinityBounds.Any.Validate(optimalSalinity, nameof(optimalSalinity));
        ChemicalBounds.TypeIiiHalfWidth.Validate(typeIiiHalfWidthPercent, nameof(typeIiiHalfWidthPercent));

        double center = optimalSalinity.Percent;
        double lowerBound = center - typeIiiHalfWidthPercent;
        // A negative lower edge is refused rather than clamped to 0 %. For example, Cse* = 1 %
        // with half-width 2 % would give −1 %.
        if (lowerBound < 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(typeIiiHalfWidthPercent), typeIiiHalfWidthPercent,
                $"Type III half-width ({typeIiiHalfWidthPercent} %) would push the lower edge below 0 % (Cse* = {center} %).");
        }
        // The upper edge is not checked here. Classify validates it against the salinity bounds.
        return Classify(salinity,
            Salinity.FromPercent(lowerBound),
            Salinity.FromPercent(center + typeIiiHalfWidthPercent));
    }

    /// <summary>The solubilization-ratio cross-check, independent of the salinity scan: when the
    /// measured oil and water solubilization ratios are equal the system is at the Type III
    /// optimum; when oil &lt; water it is on the Type I side; when oil &gt; water, on the
    /// Type II side.</summary>
    public static WinsorType FromSolubilization(double oilSolubilization, double waterSolubilization)
    {
        // The solubilization bound rejects zero and negative ratios.
        ChemicalBounds.SolubilizationRatio.Validate(oilSolubilization, nameof(oilSolubilization));
        ChemicalBounds.SolubilizationRatio.Validate(waterSolubilization, nameof(waterSolubilization));
        if (oilSolubilization < waterSolubilization)
        {
            return WinsorType.I;
        }
        if (oilSolubilization > waterSolubilization)
        {
            return WinsorType.II;
        }
        return WinsorType.III;
    }
}
