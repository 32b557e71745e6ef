/*
 * Exposes the Newman pore-volume compressibility correlations for sandstone and limestone as
 * worksheet functions taking porosity as a plain fraction.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.SCAL.Rock;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.SCAL;

public static class RockFunctions
{
    /// <summary>
    /// Porosity.FromFraction turns the cell value into the typed measure, and PerPsi turns the
    /// typed compressibility back into a bare number in 1/psi for the sheet.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SCAL.Cf.Sand.ByNewman", Description = "Calculates rock pore volume compressibility in sandstones using Newman correlation, [1/psi].")]
    public static double CfNewmanS(
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")]
        double porosity)
        => RockCompressibility.ForSandstonesByNewman(Porosity.FromFraction(porosity)).PerPsi();

    /// <summary>
    /// Same path as CfNewmanS, calling the limestone correlation instead.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.SCAL.Cf.Lime.ByNewman", Description = "Calculates rock pore volume compressibility in limestones using Newman correlation, [1/psi].")]
    public static double CfNewmanL(
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")]
        double porosity)
        => RockCompressibility.ForLimestonesByNewman(Porosity.FromFraction(porosity)).PerPsi();

}
