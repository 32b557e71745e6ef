/*
 * Wraps ProductionCommon geometry helpers as worksheet functions that forward each input unchanged
 * and return the library result. The horizontal-well area functions return acres, the unit
 * DrainageRadius takes. Their output can therefore feed it to get a radius in feet for the Re
 * inputs of the productivity and gas rate functions.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.IPR;

namespace Mimebex.PO.Module.Udf.Category.IPR;

public static class ProductionCommonFunctions
{
    [ExcelUDF(
            UnicodeName = "PO.IPR.Re",
            Description = "Calculates effective drainage radius, [ft].")]
    public static double DrainageRadius(
        [ExcelUDFParameter(UnicodeName = "A", Description = "Drainage area, [acre].")] double A)
    {
        return ProductionCommon.DrainageRadius(A);
    }


    /// <summary>
    /// Here b is the radius of the end half-circles. In DrainageAreaHorWell2 the parameter with the
    /// same name is the half minor axis of an ellipse, so the same b value does not describe the
    /// same shape in both methods.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.HW.DrainArea.Rect",
            Description = "Calculates horizontal well drainage area using two half-circles at ends plus rectangle (Joshi), [acre].")]
    public static double DrainageAreaHorWell1(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of the horizontal part of the well, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "b", Description = "Radius of the half circles, [ft].")] double b)
    {
        return ProductionCommon.DrainageAreaForHorizontalWellMethod1(L, b);
    }


    [ExcelUDF(
            UnicodeName = "PO.IPR.HW.DrainArea.Ellipse",
            Description = "Calculates horizontal well drainage area using ellipse geometry (Joshi), [acre].")]
    public static double DrainageAreaHorWell2(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of the horizontal part of the well, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "b", Description = "Half minor axis of an ellipse, [ft].")] double b)
    {
        return ProductionCommon.DrainageAreaForHorizontalWellMethod2(L, b);
    }

    /// <summary>
    /// Skin S is dimensionless, and the returned radius is in feet, the same unit as Rw.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.Rwa",
            Description = "Calculates effective wellbore radius, [ft].")]
    public static double EffectiveWellboreRadius(
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double S)
    {
        return ProductionCommon.EffectiveWellboreRadius(Rw, S);
    }
}
