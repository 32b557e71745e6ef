/*
 * Exposes proppant settling and transport calculations as Excel worksheet functions. Each method
 * has an ExcelUDF attribute that takes its name from FracFunctionNames and describes its
 * parameters and units. The method passes its arguments unchanged and in the same order to the
 * matching ProppantSettling method and returns that result. Nothing is checked or converted here.
 * The outputs are meant to be chained in a sheet; for example, a Stokes velocity in ft/min can be
 * fed into the hindered velocity, settling distance, transport ratio or Reynolds number functions.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.Frac.Proppant;

namespace Mimebex.PO.Module.Udf.Category.Frac;

/// <summary>
/// UDF wrappers for proppant settling and transport calculations.
/// </summary>
public static class ProppantFunctions
{
    /// <summary>
    /// Calculates Stokes settling velocity in infinite dilution.
    /// </summary>
    [ExcelUDF(UnicodeName = FracFunctionNames.Proppant_StokesVelocity,
        Description = "Stokes settling velocity (infinite dilution), [ft/min].")]
    public static double StokesVelocity(
        [ExcelUDFParameter(UnicodeName = "dp", Description = "Particle diameter, [in].")] double dp,
        [ExcelUDFParameter(UnicodeName = "Rho_p", Description = "Proppant density, [lbm/gal[US]].")] double rhoP,
        [ExcelUDFParameter(UnicodeName = "Rho_f", Description = "Fluid density, [lbm/gal[US]].")] double rhoF,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu)
    {
        // Densities arrive in lbm/gal and viscosity in cP under the worksheet name Ul. The C#
        // parameter names differ from the Excel names, so only their position links them to the
        // ProppantSettling arguments.
        return ProppantSettling.StokesVelocity(dp, rhoP, rhoF, mu);
    }

    /// <summary>
    /// Calculates Stokes settling velocity using specific gravity (field units).
    /// </summary>
    [ExcelUDF(UnicodeName = FracFunctionNames.Proppant_StokesVelocityField,
        Description = "Stokes settling velocity using specific gravity (field units), [ft/min].")]
    public static double StokesVelocityField(
        [ExcelUDFParameter(UnicodeName = "dp", Description = "Particle diameter, [in].")] double dp,
        [ExcelUDFParameter(UnicodeName = "SG_p", Description = "Proppant specific gravity (relative to water).")] double SG_p,
        [ExcelUDFParameter(UnicodeName = "SG_f", Description = "Fluid specific gravity (relative to water).")] double SG_f,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu)
    {
        // Works like StokesVelocity, but takes specific gravities relative to water instead of
        // densities. Diameter and viscosity use the same units, so both functions return ft/min.
        return ProppantSettling.StokesVelocityField(dp, SG_p, SG_f, mu);
    }

    /// <summary>
    /// Calculates hindered settling velocity (Richardson-Zaki).
    /// </summary>
    [ExcelUDF(UnicodeName = FracFunctionNames.Proppant_HinderedVelocity,
        Description = "Hindered settling velocity (Richardson-Zaki), [ft/min].")]
    public static double HinderedSettlingVelocity(
        [ExcelUDFParameter(UnicodeName = "vs", Description = "Stokes settling velocity, [ft/min].")] double vs,
        [ExcelUDFParameter(UnicodeName = "Cv", Description = "Proppant volume fraction, [fraction].")] double phi)
    {
        // The worksheet name Cv maps to phi, the proppant volume fraction. The vs input is
        // expected in ft/min, for example the result of either Stokes function.
        return ProppantSettling.HinderedSettlingVelocity(vs, phi);
    }

    /// <summary>
    /// Calculates wall correction factor for settling in narrow fracture.
    /// </summary>
    [ExcelUDF(UnicodeName = FracFunctionNames.Proppant_WallCorrectionFactor,
        Description = "Wall correction factor for settling in narrow fracture (Faxen), [dimensionless].")]
    public static double WallCorrectionFactor(
        [ExcelUDFParameter(UnicodeName = "dp", Description = "Particle diameter, [in].")] double dp,
        [ExcelUDFParameter(UnicodeName = "w", Description = "Fracture width, [in].")] double w)
    {
        // Particle diameter and fracture width are both in inches here, unlike the fracture width
        // in ft taken by the WellFunctions methods.
        return ProppantSettling.WallCorrectionFactor(dp, w);
    }

    /// <summary>
    /// Calculates settling distance during transport.
    /// </summary>
    [ExcelUDF(UnicodeName = FracFunctionNames.Proppant_SettlingDistance,
        Description = "Proppant settling distance during transport, [ft].")]
    public static double SettlingDistance(
        [ExcelUDFParameter(UnicodeName = "vs", Description = "Settling velocity, [ft/min].")] double vs,
        [ExcelUDFParameter(UnicodeName = "t", Description = "Transport time, [min].")] double t)
    {
        // The units follow the descriptions: a velocity in ft/min and a time in min give a
        // distance in ft.
        return ProppantSettling.SettlingDistance(vs, t);
    }

    /// <summary>
    /// Calculates transport ratio.
    /// </summary>
    [ExcelUDF(UnicodeName = FracFunctionNames.Proppant_TransportRatio,
        Description = "Proppant transport ratio (horizontal/settling velocity), [dimensionless].")]
    public static double TransportRatio(
        [ExcelUDFParameter(UnicodeName = "vH", Description = "Horizontal transport velocity, [ft/min].")] double vH,
        [ExcelUDFParameter(UnicodeName = "vs", Description = "Settling velocity, [ft/min].")] double vs)
    {
        // The description defines the ratio as horizontal over settling velocity, and the
        // arguments are passed in that order. Swapping the two cells in a worksheet would invert
        // the result.
        return ProppantSettling.TransportRatio(vH, vs);
    }

    /// <summary>
    /// Calculates particle Reynolds number.
    /// </summary>
    [ExcelUDF(UnicodeName = FracFunctionNames.Proppant_ReynoldsNumber,
        Description = "Particle Reynolds number for settling, [dimensionless].")]
    public static double ParticleReynoldsNumber(
        [ExcelUDFParameter(UnicodeName = "dp", Description = "Particle diameter, [in].")] double dp,
        [ExcelUDFParameter(UnicodeName = "vs", Description = "Settling velocity, [ft/min].")] double vs,
        [ExcelUDFParameter(UnicodeName = "Rho_f", Description = "Fluid density, [lbm/gal[US]].")] double rhoF,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Fluid viscosity, [cP].")] double mu)
    {
        // The mixed units (in, ft/min, lbm/gal, cP) are not converted here; the values reach
        // ProppantSettling exactly as entered.
        return ProppantSettling.ParticleReynoldsNumber(dp, vs, rhoF, mu);
    }
}
