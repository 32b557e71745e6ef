/*
 * Exposes effective and total compressibility formulas as worksheet functions, with results in
 * 1/psi that can feed the ct inputs of the aquifer functions. Each method passes its arguments, in
 * declared order, to the same-named method of EffectiveCompressibility and returns the result. The
 * class holds no fields, and no call depends on another.
 */
using Mimebex.Engineering.MBE.Compressibility;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.MBE.Compressibility
{
    public static class CompressibilityFunctions
    {
        [ExcelUDF(UnicodeName = MbeFunctionNames.CompUndersatOil, Description = "Calculates effective compressibility for undersaturated oil reservoir, [1/psi].")]
        [Memoized]
        public static double ForUndersaturatedOil(
            [ExcelUDFParameter(UnicodeName = "co", Description = "Oil compressibility, [1/psi].")]
            double co,
            [ExcelUDFParameter(UnicodeName = "cw", Description = "Water compressibility, [1/psi].")]
            double cw,
            [ExcelUDFParameter(UnicodeName = "cf", Description = "Formation compressibility, [1/psi].")]
            double cf,
            [ExcelUDFParameter(UnicodeName = "Swc", Description = "Connate water saturation, [fraction].")]
            double Swc)
        {
            // Swc is a fraction of pore volume, 0.25 rather than 25. This is the only function
            // here that takes the oil compressibility co.
            return EffectiveCompressibility.ForUndersaturatedOil(co, cw, cf, Swc);
        }

        [ExcelUDF(UnicodeName = MbeFunctionNames.CompGas, Description = "Calculates effective compressibility for gas reservoir, [1/psi].")]
        [Memoized]
        public static double ForGasReservoir(
            [ExcelUDFParameter(UnicodeName = "cw", Description = "Water compressibility, [1/psi].")]
            double cw,
            [ExcelUDFParameter(UnicodeName = "cf", Description = "Formation compressibility, [1/psi].")]
            double cf,
            [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
            double Sw)
        {
            // Takes no gas compressibility, only water and formation terms weighted by Sw, unlike
            // TotalSystem, which also takes cg and Sg.
            return EffectiveCompressibility.ForGasReservoir(cw, cf, Sw);
        }

        /// <summary>
        /// Per the description, cwg adds gas released from the water to cw. dRsw/dp in
        /// scf/(psi·STB) times Bg/Bw in (RB/scf)/(bbl/STB) leaves 1/psi. With dRswdp 0, cwg equals
        /// cw and the formula matches PoreVolume(cw, cf, Sw).
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.CompGeopressured, Description = "Calculates effective compressibility for geopressured reservoir with gas solubility, ce = (Sw*cwg + cf)/(1 - Sw) with cwg = cw + (Bg/Bw)*dRsw/dp, [1/psi].")]
        [Memoized]
        public static double ForGeopressured(
            [ExcelUDFParameter(UnicodeName = "cw", Description = "Base water compressibility, [1/psi].")]
            double cw,
            [ExcelUDFParameter(UnicodeName = "cf", Description = "Formation compressibility, [1/psi].")]
            double cf,
            [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
            double Sw,
            [ExcelUDFParameter(UnicodeName = "dRsw_dp", Description = "Slope of the solution gas-water ratio with pressure, dRsw/dp, [SCF/(psi.STB)].")]
            double dRswdp,
            [ExcelUDFParameter(UnicodeName = "Bg", Description = "Gas FVF, [RB/scf].")]
            double Bg,
            [ExcelUDFParameter(UnicodeName = "Bw", Description = "Water FVF, [bbl/STB].")]
            double Bw)
        {
            return EffectiveCompressibility.ForGeopressured(cw, cf, Sw, dRswdp, Bg, Bw);
        }

        [ExcelUDF(UnicodeName = MbeFunctionNames.CompPoreVol, Description = "Calculates pore volume compressibility term, [1/psi]. cpv = (cw*Swc + cf) / (1 - Swc).")]
        [Memoized]
        public static double PoreVolume(
            [ExcelUDFParameter(UnicodeName = "cw", Description = "Water compressibility, [1/psi].")]
            double cw,
            [ExcelUDFParameter(UnicodeName = "cf", Description = "Formation compressibility, [1/psi].")]
            double cf,
            [ExcelUDFParameter(UnicodeName = "Swc", Description = "Connate water saturation, [fraction].")]
            double Swc)
        {
            // Per the description, cw 3e-6, cf 4e-6 and Swc 0.3 give (0.9e-6 + 4e-6) / 0.7 = 7e-6
            // /psi.
            return EffectiveCompressibility.PoreVolume(cw, cf, Swc);
        }

        /// <summary>
        /// Per the description, Sg 0.2, cg 1e-4, Sw 0.3, cw 3e-6 and cf 4e-6 give 2e-5 + 9e-7 +
        /// 4e-6 = 2.49e-5 /psi. cf is added unweighted.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.CompTotal, Description = "Calculates total system compressibility, [1/psi]. ct = Sg*cg + Sw*cw + cf.")]
        [Memoized]
        public static double TotalSystem(
            [ExcelUDFParameter(UnicodeName = "cg", Description = "Gas compressibility, [1/psi].")]
            double cg,
            [ExcelUDFParameter(UnicodeName = "cw", Description = "Water compressibility, [1/psi].")]
            double cw,
            [ExcelUDFParameter(UnicodeName = "cf", Description = "Formation compressibility, [1/psi].")]
            double cf,
            [ExcelUDFParameter(UnicodeName = "Sg", Description = "Gas saturation, [fraction].")]
            double Sg,
            [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")]
            double Sw)
        {
            // Argument order puts the three compressibilities before the two saturations, so
            // adjacent worksheet cells are easy to swap by mistake.
            return EffectiveCompressibility.TotalSystem(cg, cw, cf, Sg, Sw);
        }
    }
}
