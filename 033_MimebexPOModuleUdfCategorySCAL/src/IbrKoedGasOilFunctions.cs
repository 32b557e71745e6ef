/*
 * Exposes four spreadsheet functions that evaluate gas-oil relative permeability by the
 * Ibrahim-Koederitz correlation: oil and gas curves for sandstone, and the same for carbonate.
 * Each function builds a new correlation object from its rock and saturation arguments on every
 * call, then asks it for one curve value at the gas saturation Sg. Nothing is cached or shared
 * between calls. The sandstone and carbonate variants take different argument sets: sandstone
 * needs Sorg, while carbonate drops Sorg and needs permeability K instead.
 */
using Mimebex.Engineering.SCAL.GasOil;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.SCAL;

/// <summary>
/// Gas-oil relative permeability functions using Ibrahim-Koederitz correlation formulation.
/// </summary>
public static class IbrKoedGasOilFunctions
{
    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Sand.GasOil.Krog",
        Description = "Calculates oil relative permeability in gas-oil system using Ibrahim-Koederitz correlation for sandstone, [fraction].")]
    public static double KrogIKSandGasOil(
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")] double Sg,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")] double Sgc,
        [ExcelUDFParameter(UnicodeName = "Sorg", Description = "Residual oil saturation in oil-gas system, [fraction].")] double Sorg,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Total of critical liquid saturations present in the system, [fraction].")] double Slc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity)
    {
        // The worksheet argument order (Sg, Sgc, Sorg, Swc, Slc, porosity) differs from the
        // constructor order (Sgc, Slc, Sorg, Swc, porosity). Because every argument is a double,
        // swapping two here would still compile and would give wrong curves. Sg is not passed to
        // the constructor; only Krog receives it.
        return new IbrKoedGasOilSandRelPerm(Sgc, Slc, Sorg, Swc, porosity).Krog(Sg);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Sand.GasOil.Krg",
        Description = "Calculates gas relative permeability in gas-oil system using Ibrahim-Koederitz correlation for sandstone, [fraction].")]
    public static double KrgIKSandGasOil(
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")] double Sg,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")] double Sgc,
        [ExcelUDFParameter(UnicodeName = "Sorg", Description = "Residual oil saturation in oil-gas system, [fraction].")] double Sorg,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Total of critical liquid saturations present in the system, [fraction].")] double Slc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity)
    {
        // Builds the model exactly as the sandstone Krog function does, so both curves for one set
        // of inputs come from the same model. Only the final call differs, returning the gas curve
        // Krg at Sg.
        return new IbrKoedGasOilSandRelPerm(Sgc, Slc, Sorg, Swc, porosity).Krg(Sg);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.GasOil.Krog",
        Description = "Calculates oil relative permeability in gas-oil system using Ibrahim-Koederitz correlation for carbonate, [fraction].")]
    public static double KrogIKCarbGasOil(
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")] double Sg,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")] double Sgc,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Total of critical liquid saturations present in the system, [fraction].")] double Slc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // The carbonate model takes no Sorg and adds permeability k as its last constructor
        // argument. Its order (Sgc, Slc, Swc, porosity, k) again differs from the worksheet order
        // (Sg, Sgc, Swc, Slc, porosity, K), with Slc moved ahead of Swc.
        return new IbrKoedGasOilCardRelPerm(Sgc, Slc, Swc, porosity, k).Krog(Sg);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.GasOil.Krg",
        Description = "Calculates gas relative permeability in gas-oil system using Ibrahim-Koederitz correlation for carbonate, [fraction].")]
    public static double KrgIKCarbGasOil(
        [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")] double Sg,
        [ExcelUDFParameter(UnicodeName = "Sgc", Description = "Critical gas saturation, [fraction].")] double Sgc,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "Slc", Description = "Total of critical liquid saturations present in the system, [fraction].")] double Slc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Matches the carbonate Krog function argument for argument, so any change to this
        // constructor mapping has to be repeated there to keep the oil and gas curves consistent.
        return new IbrKoedGasOilCardRelPerm(Sgc, Slc, Swc, porosity, k).Krg(Sg);
    }
}
