/*
 * Exposes two fracture-to-well coupling calculations as Excel worksheet functions. Each one passes
 * its arguments unchanged to HydraulicFracturing and returns its result, with no checks or unit
 * conversion.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.IPR;

namespace Mimebex.PO.Module.Udf.Category.Frac;

/// <summary>
/// UDF wrappers for fracture-well coupling calculations.
/// </summary>
public static class WellFunctions
{
    /// <summary>
    /// Calculates equivalent skin factor for a hydraulic fracture.
    /// </summary>
    [ExcelUDF(UnicodeName = FracFunctionNames.Well_SkinEq,
        Description = "Equivalent skin factor for vertical well with hydraulic fracture, [dimensionless].")]
    public static double EquivalentSkinFactor(
        [ExcelUDFParameter(UnicodeName = "Xf", Description = "Fracture half-length, [ft].")] double Xf,
        [ExcelUDFParameter(UnicodeName = "W", Description = "Fracture width, [ft].")] double W,
        [ExcelUDFParameter(UnicodeName = "Kf", Description = "Fracture permeability, [mD].")] double Kf,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Reservoir permeability, [mD].")] double K,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw)
    {
        // Widths here are in ft, not the inches used by the proppant functions. The arguments go
        // in by position in the order Xf, W, Kf, K, Rw.
        return HydraulicFracturing.EquivalentSkinFactor(Xf, W, Kf, K, Rw);
    }

    /// <summary>
    /// Calculates dimensionless fracture conductivity.
    /// </summary>
    [ExcelUDF(UnicodeName = FracFunctionNames.Well_Cfd,
        Description = "Fracture dimensionless conductivity, [dimensionless].")]
    public static double DimensionlessConductivity(
        [ExcelUDFParameter(UnicodeName = "Kf", Description = "Fracture permeability, [mD].")] double Kf,
        [ExcelUDFParameter(UnicodeName = "W", Description = "Fracture width, [ft].")] double W,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Reservoir permeability, [mD].")] double K,
        [ExcelUDFParameter(UnicodeName = "Xf", Description = "Fracture half-length, [ft].")] double Xf)
    {
        // Cfd takes its inputs in a different order (Kf, W, K, Xf) from EquivalentSkinFactor.
        // Reordering the Excel parameters without changing this call would put values into the
        // wrong slots.
        return HydraulicFracturing.Cfd(Kf, W, K, Xf);
    }
}
