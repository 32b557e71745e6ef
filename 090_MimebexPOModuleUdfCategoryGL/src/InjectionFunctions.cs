/*
 * Exposes four gas-lift injection calculations as worksheet functions. Each one passes its
 * arguments, in the same order and without conversion, to a static method of Injection and returns
 * that result. No validation or shared state lives here, and callers must supply the units listed
 * in each parameter description.
 */
using Mimebex.Engineering.AL.GL;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.GL;

public static class InjectionFunctions
{
    [ExcelUDF(
        UnicodeName = "PO.GL.Inj.Pd",
        Description = "Calculates injection gas pressure at depth, [psi].")]
    public static double PressureAtDepth(
        [ExcelUDFParameter(UnicodeName = "Ps", Description = "Surface injection pressure, [psi].")]
        double surfacePressure,
        [ExcelUDFParameter(UnicodeName = "D", Description = "Depth, [ft].")]
        double depth,
        [ExcelUDFParameter(UnicodeName = "G", Description = "Gas gradient, [psi/ft].")]
        double gasGradient)
    {
        // The psi/ft output of PO.GL.Inj.Grad fits the G argument here directly, with depth in
        // feet and surface pressure in psi.
        return Injection.PressureAtDepth(surfacePressure, depth, gasGradient);
    }

    [ExcelUDF(
        UnicodeName = "PO.GL.Inj.Grad",
        Description = "Calculates gas gradient in the annulus, [psi/ft].")]
    public static double Gradient(
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Gas specific gravity (air = 1.0), [dimensionless].")]
        double gasSpecificGravity,
        [ExcelUDFParameter(UnicodeName = "P", Description = "Average pressure, [psi].")]
        double averagePressure,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Average temperature, [degR].")]
        double averageTemperature,
        [ExcelUDFParameter(UnicodeName = "Z", Description = "Gas compressibility factor, [dimensionless].")]
        double zFactor)
    {
        // Temperature here is absolute, in degR, unlike the degF temperatures of the valve dome
        // functions. All four arguments are doubles, so swapping SG, P, T or Z against
        // GasGradient's order would still compile and would silently give a wrong gradient.
        return Injection.GasGradient(gasSpecificGravity, averagePressure, averageTemperature, zFactor);
    }

    [ExcelUDF(
        UnicodeName = "PO.GL.Inj.Qgi",
        Description = "Calculates required gas injection rate for target GLR, [mscf/d].")]
    public static double GasVolume(
        [ExcelUDFParameter(UnicodeName = "GLRt", Description = "Target total GLR, [SCF/STB].")]
        double targetGlr,
        [ExcelUDFParameter(UnicodeName = "GLRf", Description = "Formation GLR, [SCF/STB].")]
        double formationGlr,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid production rate, [STB/d].")]
        double liquidRate)
    {
        // The GLR inputs are in SCF/STB and the liquid rate in STB/d, but the result is reported
        // in mscf/d. Because this wrapper applies no scaling, any conversion rests with
        // RequiredInjectionRate.
        return Injection.RequiredInjectionRate(targetGlr, formationGlr, liquidRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.GL.Inj.Eff",
        Description = "Calculates total GLR including formation and injected gas, [SCF/STB].")]
    public static double Efficiency(
        [ExcelUDFParameter(UnicodeName = "GLRf", Description = "Formation GLR, [SCF/STB].")]
        double formationGlr,
        [ExcelUDFParameter(UnicodeName = "Qg", Description = "Gas injection rate, [mscf/d].")]
        double injectionRate,
        [ExcelUDFParameter(UnicodeName = "Ql", Description = "Liquid production rate, [STB/d].")]
        double liquidRate)
    {
        // The result comes from TotalGlr, so it is a gas-liquid ratio in SCF/STB rather than a
        // dimensionless efficiency. Its injection rate is taken in mscf/d, the same unit
        // PO.GL.Inj.Qgi returns.
        return Injection.TotalGlr(formationGlr, injectionRate, liquidRate);
    }
}
