/*
 * Exposes gas and water relative permeability functions for a gas-water system by the
 * Ibrahim-Koederitz correlation. The two functions share an identical signature, and on each call
 * they build the same IbrKoedGasWaterRelPerm model from Sgc, Slc, Swc, porosity and K before
 * evaluating it at Sg.
 */
using Mimebex.Engineering.SCAL.GasWater;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.SCAL;

/// <summary>
/// Gas-water relative permeability functions using Ibrahim-Koederitz correlation formulation.
/// </summary>
public static class IbrKoedGasWaterFunctions
{
    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.GasWat.Krgw",
        Description = "Calculates gas relative permeability in gas-water system using Ibrahim-Koederitz correlation, [fraction].")]
    public static double KrgwIKGasWater(
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")] double Sg,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")] double Sgc,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Total of critical liquid saturations present in the system, [fraction].")] double Slc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // The constructor order is Sgc, Slc, Swc, porosity, k, while the worksheet order is Sg,
        // Sgc, Swc, Slc, porosity, K, so Slc and Swc swap positions here. Both are doubles, so a
        // mix-up would not be caught at compile time.
        return new IbrKoedGasWaterRelPerm(Sgc, Slc, Swc, porosity, k).Krgw(Sg);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.GasWat.Krw",
        Description = "Calculates water relative permeability in gas-water system using Ibrahim-Koederitz correlation, [fraction].")]
    public static double KrwIKGasWater(
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")] double Sg,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")] double Sgc,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Total of critical liquid saturations present in the system, [fraction].")] double Slc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // The water curve is also evaluated at Sg: Krw receives the gas saturation, so worksheet
        // callers pass Sg to this function as well, not a water saturation.
        return new IbrKoedGasWaterRelPerm(Sgc, Slc, Swc, porosity, k).Krw(Sg);
    }
}
