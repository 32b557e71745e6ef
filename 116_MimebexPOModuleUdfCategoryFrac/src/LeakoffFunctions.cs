/*
 * Exposes Carter leakoff formulas as worksheet functions that pass their arguments unchanged to
 * static methods of CarterLeakoff. The Cv and Cc functions feed PO.FRAC.Leakoff.CL, whose result
 * is the C taken by the velocity, cumulative and volume functions here and by the leakoff geometry
 * functions. These wrappers keep no state and check no input.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.Frac.Leakoff;

namespace Mimebex.PO.Module.Udf.Category.Frac;

/// <summary>
/// Excel UDF functions for fracturing fluid leakoff (Carter model, coefficients).
/// </summary>
public static class LeakoffFunctions
{
    /// <summary>
    /// This gives the velocity at a single time t; C comes from PO.FRAC.Leakoff.CL or a known value
    /// in ft/sqrt(min).
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Leakoff.Velocity",
        Description = "Carter leakoff velocity at given time, [ft/min].")]
    public static double LeakoffVelocity(
        [ExcelUDFParameter(UnicodeName = "C", Description = "Total leakoff coefficient, [ft/sqrt(min)].")] double C,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Time since fracture opened, [min].")] double t)
    {
        return CarterLeakoff.LeakoffVelocity(C, t);
    }

    /// <summary>
    /// This calls the spurt-aware model method; a zero Sp is how to ask for leakoff without spurt,
    /// as there is no spurt-free variant among these functions.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Leakoff.Cumulative",
        Description = "Cumulative fluid volume lost per unit area, [ft].")]
    public static double CumulativeLeakoff(
        [ExcelUDFParameter(UnicodeName = "C", Description = "Total leakoff coefficient, [ft/sqrt(min)].")] double C,
        [ExcelUDFParameter(UnicodeName = "Sp", Description = "Spurt loss, 0 if no spurt, [ft].")] double Sp,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Time since fracture opened, [min].")] double t)
    {
        return CarterLeakoff.CumulativeLeakoffWithSpurt(C, Sp, t);
    }

    /// <summary>
    /// The parameter description counts area over both fracture faces, so an area for one face has
    /// to be doubled before it is passed in.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Leakoff.Vol",
        Description = "Total leakoff volume from fracture, [bbl].")]
    public static double TotalLeakoffVolume(
        [ExcelUDFParameter(UnicodeName = "C", Description = "Total leakoff coefficient, [ft/sqrt(min)].")] double C,
        [ExcelUDFParameter(UnicodeName = "Sp", Description = "Spurt loss, 0 if no spurt, [ft].")] double Sp,
        [ExcelUDFParameter(UnicodeName = "A", Description = "Total fracture surface area (both faces), [ft2].")] double area,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Pumping time, [min].")] double t)
    {
        return CarterLeakoff.TotalLeakoffVolume(C, Sp, area, t);
    }

    /// <summary>
    /// Per its description, a Cw of zero means no filter cake; how the three parts combine is left
    /// to CarterLeakoff.TotalCoefficient.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Leakoff.CL",
        Description = "Total leakoff coefficient from components (series combination), [ft/sqrt(min)].")]
    public static double TotalCoefficient(
        [ExcelUDFParameter(UnicodeName = "Cv", Description = "Viscosity-controlled coefficient, [ft/sqrt(min)].")] double Cv,
        [ExcelUDFParameter(UnicodeName = "Cc", Description = "Compressibility-controlled coefficient, [ft/sqrt(min)].")] double Cc,
        [ExcelUDFParameter(UnicodeName = "Cw", Description = "Wall-building coefficient, 0 for no filter cake, [ft/sqrt(min)].")] double Cw)
    {
        return CarterLeakoff.TotalCoefficient(Cv, Cc, Cw);
    }

    /// <summary>
    /// dP is fracture pressure minus reservoir pressure, k is in mD and porosity is a fraction, not
    /// a percent.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Leakoff.Cv",
        Description = "Viscosity-controlled leakoff coefficient (Cv), [ft/sqrt(min)].")]
    public static double ViscosityControlledCoefficient(
        [ExcelUDFParameter(UnicodeName = "K", Description = "Formation permeability, [mD].")] double k,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Formation porosity, [fraction].")] double phi,
        [ExcelUDFParameter(UnicodeName = "dP", Description = "Pressure difference (Pfrac - Pres), [psi].")] double deltaP,
        [ExcelUDFParameter(UnicodeName = "Ufrac", Description = "Fracturing fluid viscosity, [cP].")] double muFrac)
    {
        return CarterLeakoff.ViscosityControlledCoefficient(k, phi, deltaP, muFrac);
    }

    /// <summary>
    /// This uses reservoir fluid viscosity, where Cv uses fracturing fluid viscosity; both take the
    /// same k, porosity and dP cells.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Leakoff.Cc",
        Description = "Compressibility-controlled leakoff coefficient (Cc), [ft/sqrt(min)].")]
    public static double CompressibilityControlledCoefficient(
        [ExcelUDFParameter(UnicodeName = "K", Description = "Formation permeability, [mD].")] double k,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Formation porosity, [fraction].")] double phi,
        [ExcelUDFParameter(UnicodeName = "ct", Description = "Total compressibility, [1/psi].")] double ct,
        [ExcelUDFParameter(UnicodeName = "dP", Description = "Pressure difference (Pfrac - Pres), [psi].")] double deltaP,
        [ExcelUDFParameter(UnicodeName = "Ures", Description = "Reservoir fluid viscosity, [cP].")] double muRes)
    {
        return CarterLeakoff.CompressibilityControlledCoefficient(k, phi, ct, deltaP, muRes);
    }

    /// <summary>
    /// Vfrac and Vtotal are both in bbl, so a volume from PO.FRAC.PKN.Volume, KGD.Volume or
    /// Radial.Volume can be passed directly.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.FRAC.Leakoff.Eff",
        Description = "Fracturing fluid efficiency, [fraction].")]
    public static double FluidEfficiency(
        [ExcelUDFParameter(UnicodeName = "Vfrac", Description = "Fracture volume, [bbl].")] double Vfrac,
        [ExcelUDFParameter(UnicodeName = "Vtotal", Description = "Total fluid pumped, [bbl].")] double Vtotal)
    {
        return CarterLeakoff.FluidEfficiency(Vfrac, Vtotal);
    }
}
