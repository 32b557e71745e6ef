using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.AL.RP;

namespace Mimebex.PO.Module.Udf.Category.RP;

/// <summary>
/// Excel UDFs for rod pump load calculations.
/// </summary>
public static class LoadFunctions
{
    /// <summary>
    /// Calculates fluid load on plunger.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.FluidLoad",
        Description = "Calculates fluid load on plunger, [lbf].")]
    public static double FluidLoad(
        [ExcelUDFParameter(UnicodeName = "Ap", Description = "Plunger area, [in2].")]
        double plungerArea,
        [ExcelUDFParameter(UnicodeName = "H", Description = "Net lift: depth from surface to the annulus fluid level (the pump depth when pumped off), [ft].")]
        double fluidLevel,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Fluid pressure gradient, [psi/ft].")]
        double fluidGradient)
    {
        // The H argument expects net lift in ft, so the output of PO.RP.Pump.NetLift can be passed
        // in directly. The arguments go to the engine in the order area, level, gradient.
        return Load.FluidLoad(plungerArea, fluidLevel, fluidGradient);
    }

    /// <summary>
    /// Calculates Peak Polished Rod Load (PPRL) using API RP 11L method.
    /// PPRL = Wrf + (F1 / Skr) × Skr
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.PPRL",
        Description = "Calculates Peak Polished Rod Load using API RP 11L method, PPRL = Wrf + (F1/Skr)*Skr, [lbf].")]
    public static double PPRL(
        [ExcelUDFParameter(UnicodeName = "Wrf", Description = "Buoyant rod weight, [lbf].")]
        double buoyantRodWeight,
        [ExcelUDFParameter(UnicodeName = "F1_over_Skr", Description = "API RP 11L acceleration factor ratio F1/Skr read from the chart, [dimensionless].")]
        double F1_over_Skr,
        [ExcelUDFParameter(UnicodeName = "Skr", Description = "API RP 11L load scale the chart ratio is applied to (Skr = S*kr), [lbf].")]
        double Skr)
    {
        // By the formula in the description, the ratio times Skr gives back F1. For example, Wrf
        // 10,000, F1/Skr 0.3 and Skr 8,000 give 10,000 + 2,400 = 12,400 lbf.
        return Load.PeakPolishedRodLoad(buoyantRodWeight, F1_over_Skr, Skr);
    }

    /// <summary>
    /// Calculates Minimum Polished Rod Load (MPRL) using API RP 11L method.
    /// MPRL = Wrf - (F2 / Skr) × Skr
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.MPRL",
        Description = "Calculates Minimum Polished Rod Load using API RP 11L method, MPRL = Wrf - (F2/Skr)*Skr, [lbf].")]
    public static double MPRL(
        [ExcelUDFParameter(UnicodeName = "Wrf", Description = "Buoyant rod weight, [lbf].")]
        double buoyantRodWeight,
        [ExcelUDFParameter(UnicodeName = "F2_over_Skr", Description = "API RP 11L deceleration factor ratio F2/Skr read from the chart, [dimensionless].")]
        double F2_over_Skr,
        [ExcelUDFParameter(UnicodeName = "Skr", Description = "API RP 11L load scale the chart ratio is applied to (Skr = S*kr), [lbf].")]
        double Skr)
    {
        // By the formula in the description, Wrf 10,000, F2/Skr 0.2 and Skr 8,000 give 10,000 −
        // 1,600 = 8,400 lbf. A product larger than Wrf makes the result negative.
        return Load.MinimumPolishedRodLoad(buoyantRodWeight, F2_over_Skr, Skr);
    }

    /// <summary>
    /// Calculates simplified Peak Polished Rod Load (static, no dynamic effects).
    /// PPRL ≈ Wrf + Fo
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.PPRL.Simple",
        Description = "Calculates simplified PPRL (static, no dynamic effects), [lbf].")]
    public static double PPRLSimple(
        [ExcelUDFParameter(UnicodeName = "Wrf", Description = "Buoyant rod weight, [lbf].")]
        double buoyantRodWeight,
        [ExcelUDFParameter(UnicodeName = "Fo", Description = "Fluid load, [lbf].")]
        double fluidLoad)
    {
        // Fo is in lbf, the same unit as PO.RP.Load.FluidLoad returns, so that result feeds in
        // with no conversion.
        return Load.PeakPolishedRodLoadSimplified(buoyantRodWeight, fluidLoad);
    }

    /// <summary>
    /// Calculates simplified Minimum Polished Rod Load (static, no dynamic effects).
    /// MPRL = Wrf
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.MPRL.Simple",
        Description = "Calculates simplified MPRL (static, no dynamic effects), [lbf].")]
    public static double MPRLSimple(
        [ExcelUDFParameter(UnicodeName = "Wrf", Description = "Buoyant rod weight, [lbf].")]
        double buoyantRodWeight)
    {
        // Only the buoyant rod weight is used, so neither the fluid load nor acceleration lowers
        // the result.
        return Load.MinimumPolishedRodLoadSimplified(buoyantRodWeight);
    }

    /// <summary>
    /// Calculates Load Range (PPRL - MPRL).
    /// This is an indicator for rod fatigue.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.Range",
        Description = "Calculates polished rod load range (PPRL - MPRL), [lbf].")]
    public static double Range(
        [ExcelUDFParameter(UnicodeName = "PPRL", Description = "Peak polished rod load, [lbf].")]
        double pprl,
        [ExcelUDFParameter(UnicodeName = "MPRL", Description = "Minimum polished rod load, [lbf].")]
        double mprl)
    {
        // The arguments are passed as peak then minimum. By the formula, swapping them gives a
        // negative range.
        return Load.LoadRange(pprl, mprl);
    }

    /// <summary>
    /// Calculates the highest pumping speed that keeps the downward acceleration at
    /// the top of the stroke within a fraction of gravity (Guo Eq. 12.34):
    /// N = sqrt(70,471.2·L / (S·(1 ∓ c/h))).
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.Nmax",
        Description = "Calculates the highest pumping speed that keeps the downward acceleration at the top of the stroke within a fraction L of gravity, N = sqrt(70,471.2·L/(S·(1 ∓ c/h))) (Guo Eq. 12.34), [SPM].")]
    public static double MaximumPumpingSpeed(
        [ExcelUDFParameter(UnicodeName = "S", Description = "Surface stroke length, [in].")]
        double strokeLength,
        [ExcelUDFParameter(UnicodeName = "c_h", Description = "Crank-to-pitman ratio c/h, 0 to 1, [dimensionless].")]
        double crankToPitmanRatio,
        [ExcelUDFParameter(UnicodeName = "L_acc", Description = "Largest allowed downward acceleration as a fraction of gravity, about 0.5, [dimensionless].")]
        double accelerationLimit,
        [ExcelUDFParameter(UnicodeName = "geometry", Description = "Optional. Pumping unit geometry: \"conventional\" or \"air-balanced\". Omitted: conventional.")]
        string geometry = PumpingUnits.Conventional)
    {
        // Parse runs before the engine call, so a bad geometry string raises ArgumentException
        // here. With c/h = 0 the geometry has no effect: S 100 and L_acc 0.5 give sqrt(352.356) ≈
        // 18.77 SPM.
        return Load.MaximumPumpingSpeed(strokeLength, crankToPitmanRatio, accelerationLimit, PumpingUnits.Parse(geometry));
    }

    /// <summary>
    /// Calculates the upstroke acceleration factor F1 of the approximate (Mills) polished
    /// rod load: F1 = S·N²·(1 ± c/h)/70,471.2 (Guo Eqs. 12.20 and 12.21).
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.F1.Mills",
        Description = "Calculates the upstroke acceleration factor F1 of the approximate (Mills) polished rod load, F1 = S·N²·(1 ± c/h)/70,471.2 (Guo Eqs. 12.20 and 12.21), [dimensionless].")]
    public static double MillsAccelerationFactorF1(
        [ExcelUDFParameter(UnicodeName = "S", Description = "Surface stroke length, [in].")]
        double strokeLength,
        [ExcelUDFParameter(UnicodeName = "N", Description = "Pumping speed, [SPM].")]
        double pumpingSpeed,
        [ExcelUDFParameter(UnicodeName = "c_h", Description = "Crank-to-pitman ratio c/h, 0 to 1, [dimensionless].")]
        double crankToPitmanRatio,
        [ExcelUDFParameter(UnicodeName = "geometry", Description = "Optional. Pumping unit geometry: \"conventional\" or \"air-balanced\". Omitted: conventional.")]
        string geometry = PumpingUnits.Conventional)
    {
        // With c/h = 0 the geometry drops out: S 100 and N 10 give 10,000/70,471.2 ≈ 0.142.
        return Load.MillsAccelerationFactorF1(strokeLength, pumpingSpeed, crankToPitmanRatio, PumpingUnits.Parse(geometry));
    }

    /// <summary>
    /// Calculates the downstroke acceleration factor F2 of the approximate (Mills) polished
    /// rod load: F2 = S·N²·(1 ∓ c/h)/70,471.2 (Guo Eqs. 12.23 and 12.24).
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.F2.Mills",
        Description = "Calculates the downstroke acceleration factor F2 of the approximate (Mills) polished rod load, F2 = S·N²·(1 ∓ c/h)/70,471.2 (Guo Eqs. 12.23 and 12.24), [dimensionless].")]
    public static double MillsAccelerationFactorF2(
        [ExcelUDFParameter(UnicodeName = "S", Description = "Surface stroke length, [in].")]
        double strokeLength,
        [ExcelUDFParameter(UnicodeName = "N", Description = "Pumping speed, [SPM].")]
        double pumpingSpeed,
        [ExcelUDFParameter(UnicodeName = "c_h", Description = "Crank-to-pitman ratio c/h, 0 to 1, [dimensionless].")]
        double crankToPitmanRatio,
        [ExcelUDFParameter(UnicodeName = "geometry", Description = "Optional. Pumping unit geometry: \"conventional\" or \"air-balanced\". Omitted: conventional.")]
        string geometry = PumpingUnits.Conventional)
    {
        // F1 and F2 apply the c/h term with opposite signs, so pass the same geometry to both for
        // one unit.
        return Load.MillsAccelerationFactorF2(strokeLength, pumpingSpeed, crankToPitmanRatio, PumpingUnits.Parse(geometry));
    }

    /// <summary>
    /// Calculates Peak Polished Rod Load with the approximate (Mills) acceleration factor
    /// (Guo Eq. 12.17): PPRL = Wf − SG·62.4·Wr/490 + Wr·(1 + F1).
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.PPRL.Mills",
        Description = "Calculates Peak Polished Rod Load with the approximate (Mills) acceleration factor, PPRL = Wf − SG·62.4·Wr/490 + Wr·(1 + F1) (Guo Eq. 12.17), [lbf].")]
    public static double MillsPPRL(
        [ExcelUDFParameter(UnicodeName = "Wf", Description = "Fluid load on the plunger, [lbf].")]
        double fluidLoad,
        [ExcelUDFParameter(UnicodeName = "Wr", Description = "Rod string weight in air, [lbf].")]
        double rodWeightInAir,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Specific gravity of the fluid in the tubing (water = 1), [dimensionless].")]
        double fluidSpecificGravity,
        [ExcelUDFParameter(UnicodeName = "F1", Description = "Upstroke acceleration factor F1, from PO.RP.Load.F1.Mills, [dimensionless].")]
        double accelerationFactorF1)
    {
        // Wr is the weight in air, not Wrf, because the formula subtracts the buoyancy itself. For
        // example, Wf 5,000, Wr 10,000, SG 1 and F1 0.14 give 5,000 − 1,273.5 + 11,400 = 15,126.5
        // lbf.
        return Load.MillsPeakPolishedRodLoad(fluidLoad, rodWeightInAir, fluidSpecificGravity, accelerationFactorF1);
    }

    /// <summary>
    /// Calculates Minimum Polished Rod Load with the approximate (Mills) acceleration factor
    /// (Guo Section 12.4.2): MPRL = Wr·(1 − F2) − SG·62.4·Wr/490.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.RP.Load.MPRL.Mills",
        Description = "Calculates Minimum Polished Rod Load with the approximate (Mills) acceleration factor, MPRL = Wr·(1 − F2) − SG·62.4·Wr/490 (Guo Section 12.4.2), [lbf].")]
    public static double MillsMPRL(
        [ExcelUDFParameter(UnicodeName = "Wr", Description = "Rod string weight in air, [lbf].")]
        double rodWeightInAir,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Specific gravity of the fluid in the tubing (water = 1), [dimensionless].")]
        double fluidSpecificGravity,
        [ExcelUDFParameter(UnicodeName = "F2", Description = "Downstroke acceleration factor F2, from PO.RP.Load.F2.Mills, [dimensionless].")]
        double accelerationFactorF2)
    {
        // With c/h = 0, F2 equals F1. Wr 10,000, SG 1 and F2 0.14 give 8,600 − 1,273.5 = 7,326.5
        // lbf.
        return Load.MillsMinimumPolishedRodLoad(rodWeightInAir, fluidSpecificGravity, accelerationFactorF2);
    }
}
