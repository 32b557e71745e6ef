using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.PVT.Correlations;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.PVT;

/// <summary>
/// Formation-water correlations.
/// </summary>
public static class WaterFunctions
{
    /// <summary>
    /// McCain: Bw = (1 + ΔVwt)·(1 + ΔVwp), gas-free water; salinity is not an input.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.PVT.Bw.ByMcCain", Description = "Calculates water formation volume factor by McCain, [bbl/STB].")]
    public static double BwMcCain(
        [ExcelUDFParameter(UnicodeName = "P", Description = "Pressure, [psi].")] double P,
        [ExcelUDFParameter(UnicodeName = "T_degF", Description = "Temperature, [degF].")] double T)
        => WaterVolumeFactor.ByMcCain(Pressure.FromPsi(P), Temperature.FromDegF(T)).BblPerStb;
}
