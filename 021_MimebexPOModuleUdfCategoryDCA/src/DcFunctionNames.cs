/*
 * Defines the worksheet names under which the decline-curve functions are published, as string
 * constants. The UDF wrapper classes pass these constants as the UnicodeName of their ExcelUDF
 * attributes, so the text here is what a worksheet formula must call. Names are grouped by decline
 * model, each with the same six operations, and are followed by derivative, conversion, data and
 * statistics names.
 */
namespace Mimebex.PO.Module.Udf.Category.DCA
{
    /// <summary>
    /// The members must stay const rather than static readonly, because C# attribute arguments
    /// accept only compile-time constants and the ExcelUDF attributes reference these fields
    /// directly. Being const, each value is copied at compile time into any assembly that uses it,
    /// so a change here takes effect there only after that assembly is rebuilt.
    /// </summary>
    public static class DcFunctionNames
    {
        // Arps (hyperbolic)
        public const string ArpsRate = "PO.DCA.Arps.Rate";
        /// <summary>
        /// Each model group follows the pattern PO.DCA.&lt;model&gt;.&lt;operation&gt; with Rate,
        /// Prod, Time, EUR, Fit and WFit. In the Stretched Exponential and Transient Hyperbolic
        /// wrappers, Prod is bound to the Cumulative method and WFit to the fit that also takes a
        /// weights array.
        /// </summary>
        public const string ArpsProd = "PO.DCA.Arps.Prod";
        public const string ArpsTime = "PO.DCA.Arps.Time";
        public const string ArpsEUR = "PO.DCA.Arps.EUR";
        public const string ArpsFit = "PO.DCA.Arps.Fit";
        public const string ArpsWFit = "PO.DCA.Arps.WFit";

        // Duong
        public const string DuongRate = "PO.DCA.Duong.Rate";
        public const string DuongProd = "PO.DCA.Duong.Prod";
        public const string DuongTime = "PO.DCA.Duong.Time";
        public const string DuongEUR = "PO.DCA.Duong.EUR";
        public const string DuongFit = "PO.DCA.Duong.Fit";
        public const string DuongWFit = "PO.DCA.Duong.WFit";

        // Modified Hyperbolic (MHDM)
        public const string ModHypRate = "PO.DCA.ModHyp.Rate";
        public const string ModHypProd = "PO.DCA.ModHyp.Prod";
        public const string ModHypTime = "PO.DCA.ModHyp.Time";
        public const string ModHypEUR = "PO.DCA.ModHyp.EUR";
        public const string ModHypFit = "PO.DCA.ModHyp.Fit";
        public const string ModHypWFit = "PO.DCA.ModHyp.WFit";

        // Power Law Exponential (PLE)
        public const string PLERate = "PO.DCA.PLE.Rate";
        public const string PLEProd = "PO.DCA.PLE.Prod";
        public const string PLETime = "PO.DCA.PLE.Time";
        public const string PLEEUR = "PO.DCA.PLE.EUR";
        public const string PLEFit = "PO.DCA.PLE.Fit";
        public const string PLEWFit = "PO.DCA.PLE.WFit";

        // Stretched Exponential (SEDM)
        public const string SEDMRate = "PO.DCA.SEDM.Rate";
        public const string SEDMProd = "PO.DCA.SEDM.Prod";
        public const string SEDMTime = "PO.DCA.SEDM.Time";
        public const string SEDMEUR = "PO.DCA.SEDM.EUR";
        public const string SEDMFit = "PO.DCA.SEDM.Fit";
        public const string SEDMWFit = "PO.DCA.SEDM.WFit";

        // Arps–Kanfar–Blasingame (AKB)
        public const string AKBRate = "PO.DCA.AKB.Rate";
        public const string AKBProd = "PO.DCA.AKB.Prod";
        public const string AKBTime = "PO.DCA.AKB.Time";
        public const string AKBEUR = "PO.DCA.AKB.EUR";
        public const string AKBFit = "PO.DCA.AKB.Fit";
        public const string AKBWFit = "PO.DCA.AKB.WFit";

        // Transient Hyperbolic (THM)
        public const string THMRate = "PO.DCA.THM.Rate";
        public const string THMProd = "PO.DCA.THM.Prod";
        public const string THMTime = "PO.DCA.THM.Time";
        public const string THMEUR = "PO.DCA.THM.EUR";
        public const string THMFit = "PO.DCA.THM.Fit";
        public const string THMWFit = "PO.DCA.THM.WFit";

        // Logistic Growth (LGM)
        public const string LGMRate = "PO.DCA.LGM.Rate";
        public const string LGMProd = "PO.DCA.LGM.Prod";
        public const string LGMTime = "PO.DCA.LGM.Time";
        public const string LGMEUR = "PO.DCA.LGM.EUR";
        public const string LGMFit = "PO.DCA.LGM.Fit";
        public const string LGMWFit = "PO.DCA.LGM.WFit";

        // Extended Exponential (EEDM)
        public const string EEDMRate = "PO.DCA.EEDM.Rate";
        public const string EEDMProd = "PO.DCA.EEDM.Prod";
        public const string EEDMTime = "PO.DCA.EEDM.Time";
        public const string EEDMEUR = "PO.DCA.EEDM.EUR";
        public const string EEDMFit = "PO.DCA.EEDM.Fit";
        public const string EEDMWFit = "PO.DCA.EEDM.WFit";

        // Diagnostics
        public const string DiagBourdet = "PO.DCA.Diag.Bourdet";
        /// <summary>
        /// The SemiLog variant uses the Bourdet name as its prefix, so the two names differ only in
        /// the final segment.
        /// </summary>
        public const string DiagBourdetSemiLog = "PO.DCA.Diag.Bourdet.SemiLog";
        public const string DiagBeta = "PO.DCA.Diag.Beta";
        public const string DiagBParam = "PO.DCA.Diag.bParam";

        // Derivative functions (D(t))
        public const string ArpsD = "PO.DCA.Arps.D";
        /// <summary>
        /// The D(t) names sit in their own block but keep each model's segment, so PO.DCA.SEDM.D
        /// and PO.DCA.THM.D read alongside that model's other functions; those two are used by the
        /// D(t) wrappers of their models.
        /// </summary>
        public const string ModHypD = "PO.DCA.ModHyp.D";
        public const string PLED = "PO.DCA.PLE.D";
        public const string SEDMD = "PO.DCA.SEDM.D";
        public const string EEDMD = "PO.DCA.EEDM.D";
        public const string DuongD = "PO.DCA.Duong.D";
        public const string LGMD = "PO.DCA.LGM.D";
        public const string THMD = "PO.DCA.THM.D";
        public const string AKBD = "PO.DCA.AKB.D";

        // Conversions
        public const string ConvertNominalToEffective = "PO.DCA.Convert.NominalToEffective";
        public const string ConvertEffectiveToNominal = "PO.DCA.Convert.EffectiveToNominal";
        public const string ConvertAnnualToMonthly = "PO.DCA.Convert.AnnualToMonthly";
        public const string ConvertMonthlyToAnnual = "PO.DCA.Convert.MonthlyToAnnual";
        public const string ConvertDailyToAnnual = "PO.DCA.Convert.DailyToAnnual";

        // Diagnostics / utilities
        public const string DataOutlierFlag = "PO.DCA.Data.OutlierFlag";
        public const string DataClean = "PO.DCA.Data.Clean";

        // Statistical metrics helpers
        public const string SSE = "PO.Stats.SSE";
        /// <summary>
        /// The statistics names use the PO.Stats prefix instead of PO.DCA, so by name they are
        /// grouped apart from the decline-curve functions.
        /// </summary>
        public const string LogSSE = "PO.Stats.LogSSE";
        public const string WSSE = "PO.Stats.WSSE";
        public const string WLogSSE = "PO.Stats.WLogSSE";
        public const string RMSE = "PO.Stats.RMSE";
        public const string R2 = "PO.Stats.R2";
    }
}
