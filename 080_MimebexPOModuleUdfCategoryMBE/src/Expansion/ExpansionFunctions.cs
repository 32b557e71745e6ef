/*
 * Turns PVT and compressibility inputs into the expansion terms of the material balance, with each
 * method forwarding to ExpansionTerms and no state kept between calls. By the registered
 * descriptions, Eo, Eg and Efw are separate per-STB terms, and Et combines them as Eo + m*Eg +
 * Efw. Bt is built from the same Bo, Rs, Rsi and Bg that Eo uses. EgGas is a per-scf term for gas
 * reservoirs and is not the Eg that Et takes.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.MBE.Expansion;

namespace Mimebex.PO.Module.Udf.Category.MBE.Expansion;

public static class ExpansionFunctions
{
    /// <summary>
    /// By the stated formula, Bo = 1.2, Boi = 1.25, Rs = 400, Rsi = 500 and Bg = 0.001 give -0.05 +
    /// 100 * 0.001 = 0.05 bbl/STB. With the same inputs Bt gives 1.3, so Eo equals Bt minus Boi.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Exp.Eo", Description = "Calculates oil and dissolved gas expansion term (Eo), [bbl/STB]. Eo = (Bo-Boi) + (Rsi-Rs)*Bg.")]
    [Memoized]
    public static double Eo(
        [ExcelUDFParameter(UnicodeName = "Bo", Description = "Current oil FVF, [bbl/STB].")] double Bo,
        [ExcelUDFParameter(UnicodeName = "Boi", Description = "Initial oil FVF, [bbl/STB].")] double Boi,
        [ExcelUDFParameter(UnicodeName = "Rs", Description = "Current solution GOR, [SCF/STB].")] double Rs,
        [ExcelUDFParameter(UnicodeName = "Rsi", Description = "Initial solution GOR, [SCF/STB].")] double Rsi,
        [ExcelUDFParameter(UnicodeName = "Bg", Description = "Current gas FVF, [RB/scf].")] double Bg)
        => ExpansionTerms.Eo(Bo, Boi, Rs, Rsi, Bg);

    /// <summary>
    /// Boi = 1.25, Bg = 0.0012 and Bgi = 0.001 give 1.25 * 0.2 = 0.25 bbl/STB. The Boi factor puts
    /// the result per STB of oil, which lets Et and the drive indices scale it by m and N.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Exp.Eg", Description = "Calculates gas cap expansion term (Eg) for oil reservoirs, [bbl/STB]. Eg = Boi*(Bg/Bgi - 1).")]
    [Memoized]
    public static double Eg(
        [ExcelUDFParameter(UnicodeName = "Boi", Description = "Initial oil FVF, [bbl/STB].")] double Boi,
        [ExcelUDFParameter(UnicodeName = "Bg", Description = "Current gas FVF, [RB/scf].")] double Bg,
        [ExcelUDFParameter(UnicodeName = "Bgi", Description = "Initial gas FVF, [RB/scf].")] double Bgi)
        => ExpansionTerms.Eg(Boi, Bg, Bgi);

    /// <summary>
    /// Returns the plain change in Bg, in RB/scf, so it is not in the bbl/STB unit that the Eg
    /// argument of Et expects.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Exp.Eg.Gas", Description = "Calculates gas expansion for pure gas reservoirs, [RB/scf]. Eg = Bg - Bgi.")]
    [Memoized]
    public static double EgGas(
        [ExcelUDFParameter(UnicodeName = "Bg", Description = "Current gas FVF, [RB/scf].")] double Bg,
        [ExcelUDFParameter(UnicodeName = "Bgi", Description = "Initial gas FVF, [RB/scf].")] double Bgi)
        => ExpansionTerms.EgGas(Bg, Bgi);

    /// <summary>
    /// deltaP is initial minus current pressure, so it is positive once pressure has fallen. Pass m
    /// = 0 when there is no gas cap.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Exp.Efw", Description = "Calculates formation/water expansion term (Efw), [bbl/STB]. Accounts for rock compaction and connate water expansion.")]
    [Memoized]
    public static double Efw(
        [ExcelUDFParameter(UnicodeName = "Boi", Description = "Initial oil FVF, [bbl/STB].")] double Boi,
        [ExcelUDFParameter(UnicodeName = "cw", Description = "Water compressibility, [1/psi].")] double cw,
        [ExcelUDFParameter(UnicodeName = "cf", Description = "Formation compressibility, [1/psi].")] double cf,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Connate water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "m", Description = "Gas cap ratio. 0 for no gas cap.")] double m,
        [ExcelUDFParameter(UnicodeName = "deltaP", Description = "Pressure drop = pi - p, [psi].")] double deltaP)
        => ExpansionTerms.Efw(Boi, cw, cf, Swc, m, deltaP);

    /// <summary>
    /// m is the last argument here but the fifth in Efw, so spreadsheet calls cannot be copied
    /// between the two by position.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.MBE.Exp.Et", Description = "Calculates total expansion term (Et), [bbl/STB]. Et = Eo + m*Eg + Efw.")]
    [Memoized]
    public static double Et(
        [ExcelUDFParameter(UnicodeName = "Eo", Description = "Oil expansion term, [bbl/STB].")] double Eo,
        [ExcelUDFParameter(UnicodeName = "Eg", Description = "Gas cap expansion term, [bbl/STB].")] double Eg,
        [ExcelUDFParameter(UnicodeName = "Efw", Description = "Formation/water expansion term, [bbl/STB].")] double Efw,
        [ExcelUDFParameter(UnicodeName = "m", Description = "Gas cap ratio. 0 for no gas cap.")] double m)
        => ExpansionTerms.Et(Eo, Eg, Efw, m);

    [ExcelUDF(UnicodeName = "PO.MBE.Exp.Bt", Description = "Calculates two-phase formation volume factor (Bt), [bbl/STB]. Bt = Bo + (Rsi-Rs)*Bg.")]
    [Memoized]
    public static double Bt(
        [ExcelUDFParameter(UnicodeName = "Bo", Description = "Current oil FVF, [bbl/STB].")] double Bo,
        [ExcelUDFParameter(UnicodeName = "Rs", Description = "Current solution GOR, [SCF/STB].")] double Rs,
        [ExcelUDFParameter(UnicodeName = "Rsi", Description = "Initial solution GOR, [SCF/STB].")] double Rsi,
        [ExcelUDFParameter(UnicodeName = "Bg", Description = "Current gas FVF, [RB/scf].")] double Bg)
        => ExpansionTerms.Bt(Bo, Rs, Rsi, Bg);
}
