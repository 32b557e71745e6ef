/*
 * Holds the worksheet names of the material-balance functions as string constants, grouped by
 * topic under the PO.MBE prefix. The aquifer and compressibility classes pass these as the
 * UnicodeName of their ExcelUDF attributes, which is why they are const: attribute arguments must
 * be compile-time constants. Each name is a dotted path, and the segment after PO.MBE picks the
 * topic.
 */
namespace Mimebex.PO.Module.Udf.Category.MBE
{
    /// <summary>
    /// Renaming an identifier here only touches code, but changing a string value changes the name
    /// a sheet calls the function by.
    /// </summary>
    public static class MbeFunctionNames
    {
        // Gas material balance
        public const string GasPz = "PO.MBE.Gas.Pz";
        /// <summary>
        /// Mod names sit beside their plain counterparts, ModPz beside Pz and ModOGIP beside OGIP,
        /// and differ only in that segment.
        /// </summary>
        public const string GasModPz = "PO.MBE.Gas.ModPz";
        public const string GasOGIP = "PO.MBE.Gas.OGIP";
        /// <summary>
        /// OGIP.Reg extends OGIP with one more segment. The same pattern gives OOIP.Reg and OOIP.We
        /// below, and Eg.Gas beside Eg.
        /// </summary>
        public const string GasOGIPReg = "PO.MBE.Gas.OGIP.Reg";
        public const string GasModOGIP = "PO.MBE.Gas.ModOGIP";
        public const string GasPredP = "PO.MBE.Gas.PredP";
        public const string GasPredGp = "PO.MBE.Gas.PredGp";
        public const string GasRF = "PO.MBE.Gas.RF";
        public const string GasURF = "PO.MBE.Gas.URF";

        // Oil material balance
        public const string OilOOIP = "PO.MBE.Oil.OOIP";
        public const string OilOOIPReg = "PO.MBE.Oil.OOIP.Reg";
        public const string OilOOIPWe = "PO.MBE.Oil.OOIP.We";
        public const string OilNandM = "PO.MBE.Oil.NandM";
        public const string OilWe = "PO.MBE.Oil.We";
        public const string OilResidual = "PO.MBE.Oil.Residual";

        // Expansion terms
        public const string ExpEo = "PO.MBE.Exp.Eo";
        public const string ExpEg = "PO.MBE.Exp.Eg";
        public const string ExpEgGas = "PO.MBE.Exp.Eg.Gas";
        public const string ExpEfw = "PO.MBE.Exp.Efw";
        public const string ExpEt = "PO.MBE.Exp.Et";
        public const string ExpBt = "PO.MBE.Exp.Bt";

        // Withdrawal
        public const string WithdrawalOil = "PO.MBE.F.Oil";
        /// <summary>
        /// The withdrawal strings use F as their segment, not the word Withdrawal.
        /// </summary>
        public const string WithdrawalGas = "PO.MBE.F.Gas";

        // Compressibility
        public const string CompUndersatOil = "PO.MBE.Ce.UnSat.Oil";
        public const string CompGas = "PO.MBE.Ce.Gas";
        public const string CompGeopressured = "PO.MBE.Ce.Geopressured";
        public const string CompPoreVol = "PO.MBE.Ce.PoreVol";
        public const string CompTotal = "PO.MBE.Ce.Total";

        // Drive index
        public const string DrivesDDI = "PO.MBE.Drives.DDI";
        public const string DrivesGDI = "PO.MBE.Drives.GDI";
        public const string DrivesWDI = "PO.MBE.Drives.WDI";
        public const string DrivesCDI = "PO.MBE.Drives.CDI";
        public const string DrivesAll = "PO.MBE.Drives.All";

        // Aquifer - Pot
        public const string AqPotVol = "PO.MBE.Aq.Pot.Vol";
        public const string AqPotWe = "PO.MBE.Aq.Pot.We";

        // Aquifer - Schilthuis
        public const string AqSchRate = "PO.MBE.Aq.Sch.Rate";
        public const string AqSchWe = "PO.MBE.Aq.Sch.We";

        // Aquifer - Fetkovich
        public const string AqFetWei = "PO.MBE.Aq.Fet.Wei";
        public const string AqFetJ = "PO.MBE.Aq.Fet.J";
        public const string AqFetJLin = "PO.MBE.Aq.Fet.JLin";
        public const string AqFetPa = "PO.MBE.Aq.Fet.Pa";
        public const string AqFetRate = "PO.MBE.Aq.Fet.Rate";
        public const string AqFetWi = "PO.MBE.Aq.Fet.Wi";
        public const string AqFetWe = "PO.MBE.Aq.Fet.We";

        // Aquifer - Van Everdingen-Hurst
        public const string AqVehTd = "PO.MBE.Aq.VEH.tD";
        public const string AqVehReD = "PO.MBE.Aq.VEH.reD";
        public const string AqVehU = "PO.MBE.Aq.VEH.U";
        public const string AqVehWdInf = "PO.MBE.Aq.VEH.WdInf";
        public const string AqVehWdFin = "PO.MBE.Aq.VEH.WdFin";
        public const string AqVehWe = "PO.MBE.Aq.VEH.We";
    }
}
