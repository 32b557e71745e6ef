/*
 * Computes the underground withdrawal F for oil and for gas reservoirs by forwarding to
 * UndergroundWithdrawal. The result is the F that the drive index and oil estimator functions
 * take.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.MBE.Withdrawal;

namespace Mimebex.PO.Module.Udf.Category.MBE.Withdrawal;

public static class WithdrawalFunctions
{
    /// <summary>
    /// Np = 100,000, Bo = 1.2, Rp = 800, Rs = 400, Bg = 0.001, Wp = 10,000 and Bw = 1.0 give
    /// 100,000 * 1.6 + 10,000 = 170,000 bbl. Rp is Gp/Np, not a current ratio.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.F.Oil", Description = "Calculates underground withdrawal for oil reservoir, [bbl]. F = Np*(Bo + (Rp-Rs)*Bg) + Wp*Bw.")]
    [Memoized]
    public static double ForOilReservoir(
        [ExcelUDFParameter(UnicodeName = "Np", Description = "Cumulative oil production, [STB].")] double Np,
        [ExcelUDFParameter(UnicodeName = "Bo", Description = "Current oil FVF, [bbl/STB].")] double Bo,
        [ExcelUDFParameter(UnicodeName = "Rp", Description = "Cumulative producing GOR = Gp/Np, [SCF/STB].")] double Rp,
        [ExcelUDFParameter(UnicodeName = "Rs", Description = "Current solution GOR, [SCF/STB].")] double Rs,
        [ExcelUDFParameter(UnicodeName = "Bg", Description = "Current gas FVF, [RB/scf].")] double Bg,
        [ExcelUDFParameter(UnicodeName = "Wp", Description = "Cumulative water production, [STB].")] double Wp,
        [ExcelUDFParameter(UnicodeName = "Bw", Description = "Water FVF, [bbl/STB].")] double Bw)
        => UndergroundWithdrawal.ForOilReservoir(Np, Bo, Rp, Rs, Bg, Wp, Bw);

    /// <summary>
    /// Bg is in RB/scf, so Gp * Bg is already in barrels and needs no conversion factor.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.F.Gas", Description = "Calculates underground withdrawal for gas reservoir, [bbl]. F = Gp*Bg + Wp*Bw.")]
    [Memoized]
    public static double ForGasReservoir(
        [ExcelUDFParameter(UnicodeName = "Gp", Description = "Cumulative gas production, [scf].")] double Gp,
        [ExcelUDFParameter(UnicodeName = "Bg", Description = "Current gas FVF, [RB/scf].")] double Bg,
        [ExcelUDFParameter(UnicodeName = "Wp", Description = "Cumulative water production, [STB].")] double Wp,
        [ExcelUDFParameter(UnicodeName = "Bw", Description = "Water FVF, [bbl/STB].")] double Bw)
        => UndergroundWithdrawal.ForGasReservoir(Gp, Bg, Wp, Bw);
}
