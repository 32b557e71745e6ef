using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.AL.RP;

namespace Mimebex.PO.Module.Udf.Category.RP;

/// <summary>
/// Excel UDFs for rod pump rod string calculations.
/// </summary>
public static class RodFunctions
{
    /// <summary>
    /// Calculates rod string weight in air.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.Wair",
        Description = "Calculates rod string weight in air, [lbf].")]
    public static double WeightInAir(
        [ExcelUDFParameter(UnicodeName = "Ar", Description = "Rod cross-sectional area, [in2].")]
        double rodArea,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Rod string length, [ft].")]
        double rodLength)
    {
        // L is in feet and Ar is in in². The result is in lbf.
        return Rod.WeightInAir(rodArea, rodLength);
    }

    /// <summary>
    /// Calculates buoyant rod weight in fluid.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.Wbuoy",
        Description = "Calculates buoyant rod string weight (weight in fluid), [lbf].")]
    public static double BuoyantWeight(
        [ExcelUDFParameter(UnicodeName = "Wair", Description = "Rod weight in air, [lbf].")]
        double weightInAir,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity (water = 1.0), [dimensionless].")]
        double fluidSpecificGravity)
    {
        // Wair is the whole string weight in lbf, not the weight per foot.
        return Rod.BuoyantWeight(weightInAir, fluidSpecificGravity);
    }

    /// <summary>
    /// Calculates rod cross-sectional area from diameter.
    /// Ar = π * d² / 4
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.Area",
        Description = "Calculates rod cross-sectional area from diameter, [in2].")]
    public static double AreaFromDiameter(
        [ExcelUDFParameter(UnicodeName = "d", Description = "Rod diameter, [in].")]
        double diameter)
    {
        // The diameter is in inches, so the area comes out in in².
        return Rod.AreaFromDiameter(diameter);
    }

    /// <summary>
    /// Calculates rod weight per foot for standard sizes.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.Wft",
        Description = "Calculates rod weight per foot for a given diameter, [lbf/ft].")]
    public static double WeightPerFoot(
        [ExcelUDFParameter(UnicodeName = "d", Description = "Rod diameter, [in].")]
        double diameter)
    {
        // Unlike PO.RP.Rod.Wft.Coupled, this is not limited to five table sizes, and it returns
        // lbf/ft rather than lbm/ft.
        return Rod.WeightPerFoot(diameter);
    }

    /// <summary>
    /// Calculates rod stretch due to fluid load.
    /// ΔL = Fo × L / (Ar × 30 × 10^6) × 12
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.Stretch.FluidLoad",
        Description = "Calculates rod stretch due to fluid load, [in].")]
    public static double StretchDueToFluidLoad(
        [ExcelUDFParameter(UnicodeName = "Fo", Description = "Fluid load on plunger, [lbf].")]
        double fluidLoad,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Rod string length, [ft].")]
        double rodLength,
        [ExcelUDFParameter(UnicodeName = "Ar", Description = "Rod cross-sectional area, [in2].")]
        double rodArea)
    {
        // By the formula, Fo 5,000, L 5,000 and Ar 0.6 give 25e6/18e6·12 ≈ 16.67 in.
        return Rod.StretchDueToFluidLoad(fluidLoad, rodLength, rodArea);
    }

    /// <summary>
    /// Calculates rod stretch due to weight (self-weight stretch).
    /// ΔL = Wair × L / (Ar × 30 × 10^6) × 12 / 2
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.Stretch.RodWeight",
        Description = "Calculates rod stretch due to rod weight (self-weight stretch), [in].")]
    public static double StretchDueToRodWeight(
        [ExcelUDFParameter(UnicodeName = "Wair", Description = "Rod weight in air, [lbf].")]
        double rodWeightInAir,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Rod string length, [ft].")]
        double rodLength,
        [ExcelUDFParameter(UnicodeName = "Ar", Description = "Rod cross-sectional area, [in2].")]
        double rodArea)
    {
        // The halving reflects load growing from zero at the bottom. Wair 10,000, L 5,000 and Ar
        // 0.6 give 50e6/18e6·12/2 ≈ 16.67 in.
        return Rod.StretchDueToRodWeight(rodWeightInAir, rodLength, rodArea);
    }

    /// <summary>
    /// Calculates total static rod stretch (fluid load + self-weight).
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.Stretch.Total",
        Description = "Calculates total static rod stretch (fluid load + self-weight), [in].")]
    public static double TotalStaticStretch(
        [ExcelUDFParameter(UnicodeName = "Fo", Description = "Fluid load on plunger, [lbf].")]
        double fluidLoad,
        [ExcelUDFParameter(UnicodeName = "Wair", Description = "Rod weight in air, [lbf].")]
        double rodWeightInAir,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Rod string length, [ft].")]
        double rodLength,
        [ExcelUDFParameter(UnicodeName = "Ar", Description = "Rod cross-sectional area, [in2].")]
        double rodArea)
    {
        // This is the sum of the two stretches above, on the same inputs and units.
        return Rod.TotalStaticStretch(fluidLoad, rodWeightInAir, rodLength, rodArea);
    }

    /// <summary>
    /// Calculates maximum rod stress from peak load.
    /// σmax = PPRL / Ar
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.MaxStress",
        Description = "Calculates maximum rod stress from peak load, [psi].")]
    public static double MaximumStress(
        [ExcelUDFParameter(UnicodeName = "PPRL", Description = "Peak polished rod load, [lbf].")]
        double peakLoad,
        [ExcelUDFParameter(UnicodeName = "Ar", Description = "Rod cross-sectional area, [in2].")]
        double rodArea)
    {
        // For example, PPRL 12,400 and Ar 0.6 give about 20,667 psi.
        return Rod.MaximumStress(peakLoad, rodArea);
    }

    /// <summary>
    /// Calculates minimum rod stress from minimum load.
    /// σmin = MPRL / Ar
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.MinStress",
        Description = "Calculates minimum rod stress from minimum load, [psi].")]
    public static double MinimumStress(
        [ExcelUDFParameter(UnicodeName = "MPRL", Description = "Minimum polished rod load, [lbf].")]
        double minimumLoad,
        [ExcelUDFParameter(UnicodeName = "Ar", Description = "Rod cross-sectional area, [in2].")]
        double rodArea)
    {
        // A negative MPRL gives a negative (compressive) stress by this ratio.
        return Rod.MinimumStress(minimumLoad, rodArea);
    }

    /// <summary>
    /// Calculates stress range (fatigue indicator).
    /// Δσ = σmax - σmin
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.StressRange",
        Description = "Calculates rod stress range (fatigue indicator), [psi].")]
    public static double StressRange(
        [ExcelUDFParameter(UnicodeName = "σmax", Description = "Maximum rod stress, [psi].")]
        double maxStress,
        [ExcelUDFParameter(UnicodeName = "σmin", Description = "Minimum rod stress, [psi].")]
        double minStress)
    {
        // The arguments are passed as maximum then minimum. Swapping them gives a negative range.
        return Rod.StressRange(maxStress, minStress);
    }

    /// <summary>
    /// Weight per foot of a sucker rod with its couplings (Economides Table 20-1).
    /// Covers 5/8, 3/4, 7/8, 1 and 1-1/8 in.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.Wft.Coupled",
        Description = "Looks up the weight per foot of a sucker rod with its couplings, Economides Table 20-1 (5/8, 3/4, 7/8, 1 and 1-1/8 in only), [lbm/ft].")]
    public static double CoupledWeightPerFoot(
        [ExcelUDFParameter(UnicodeName = "d", Description = "Rod diameter: 0.625, 0.75, 0.875, 1 or 1.125, [in].")]
        double diameter)
    {
        // Only 0.625, 0.75, 0.875, 1 and 1.125 in are listed. The unit is lbm/ft, not lbf/ft.
        return Rod.CoupledWeightPerFoot(diameter);
    }

    /// <summary>
    /// Pumping speed at which the steel rod string resonates: N = 237,000/L (Economides Eq. 20-8).
    /// Pump below it for dependable operation.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Rod.Nres",
        Description = "Calculates the lowest pumping speed that excites the steel rod string's natural frequency, N = 237,000/L (Economides Eq. 20-8); pump below it, [SPM].")]
    public static double ResonantPumpingSpeed(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Rod string length, [ft].")]
        double rodLength)
    {
        // For example, L 5,000 ft gives 237,000/5,000 = 47.4 SPM. Longer strings lower the limit.
        return Rod.ResonantPumpingSpeed(rodLength);
    }
}
