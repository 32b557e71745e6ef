/*
 * Converts between pressure in psi and head in feet for a fluid of given specific gravity. It also
 * builds static head and pressure at depth from true vertical depth. Every call goes unchanged to
 * Engineering.AL.ESP.Head, and nothing is stored between calls. FromPressure and ToPressure take
 * the same SG, so one gravity cell can serve both directions.
 */
using System.Linq;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.ESP;

/// <summary>
/// Head and pressure conversion functions for ESP systems.
/// </summary>
public static class HeadFunctions
{
    [ExcelUDF(UnicodeName = "PO.ESP.Head.FromPressure", Description = "Converts pressure to head using fluid specific gravity, [ft].")]
    public static double HeadFromPressure(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [psi].")] double pressure,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")] double specificGravity)
    {
        // SG is relative to water, so fresh water is 1.0. A zero or negative SG is passed on
        // without any check here.
        return Engineering.AL.ESP.Head.FromPressure(pressure, specificGravity);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Head.ToPressure", Description = "Converts head to pressure using fluid specific gravity, [psi].")]
    public static double HeadToPressure(
        [ExcelUDFParameter(UnicodeName = "H", Description = "Head, [ft].")] double head,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")] double specificGravity)
    {
        // Head is in feet and the result is in psi, the reverse of HeadFromPressure with the same
        // SG argument.
        return Engineering.AL.ESP.Head.ToPressure(head, specificGravity);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Head.Static", Description = "Calculates static head from vertical depth, [ft].")]
    public static double HeadStatic(
        [ExcelUDFParameter(UnicodeName = "TVD", Description = "True vertical depth, [ft].")] double verticalDepth,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")] double specificGravity)
    {
        // Uses true vertical depth, not measured depth along the hole, so a deviated well needs
        // its TVD computed first.
        return Engineering.AL.ESP.Head.StaticHead(verticalDepth, specificGravity);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Head.PressureAtDepth", Description = "Calculates pressure at depth given surface pressure, [psi].")]
    public static double HeadPressureAtDepth(
        [ExcelUDFParameter(UnicodeName = "P_surface", Description = "Surface pressure, [psi].")] double surfacePressure,
        [ExcelUDFParameter(UnicodeName = "TVD", Description = "True vertical depth, [ft].")] double verticalDepth,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")] double specificGravity)
    {
        // Takes the same TVD and SG as Head.Static plus a surface pressure in psi, so one pair of
        // depth and gravity cells can drive both functions.
        return Engineering.AL.ESP.Head.PressureAtDepth(surfacePressure, verticalDepth, specificGravity);
    }
}
