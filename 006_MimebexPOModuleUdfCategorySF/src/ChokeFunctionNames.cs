/*
 * Holds the fixed worksheet-function names for the choke correlations, which attributes such as
 * the ExcelUDF ones in SubcriticalFlowFunctions take as UnicodeName. Because these are public
 * const strings, their values are compiled into each consuming assembly. A changed value therefore
 * takes effect there only after that assembly is rebuilt.
 */
namespace Mimebex.PO.Module.Udf.Category.SF;

/// <summary>
/// String constants for all choke function names.
/// </summary>
public static class ChokeFunctionNames
{
    // ── Gilbert (1954) ──
    public const string GilbertRate = "PO.SF.CH.Gilbert.Rate";
    /// <summary>
    /// Pwh names the upstream-pressure solver and Size names the choke-diameter solver that pair
    /// with the Rate entry of the same correlation. The seven named correlation groups each repeat
    /// this Rate, Pwh, Size triple.
    /// </summary>
    public const string GilbertPwh = "PO.SF.CH.Gilbert.Pwh";
    public const string GilbertSize = "PO.SF.CH.Gilbert.Size";

    // ── Ros (1960) ──
    public const string RosRate = "PO.SF.CH.Ros.Rate";
    public const string RosPwh = "PO.SF.CH.Ros.Pwh";
    public const string RosSize = "PO.SF.CH.Ros.Size";

    // ── Baxendell (1957) ──
    public const string BaxendellRate = "PO.SF.CH.Baxendell.Rate";
    public const string BaxendellPwh = "PO.SF.CH.Baxendell.Pwh";
    public const string BaxendellSize = "PO.SF.CH.Baxendell.Size";

    // ── Achong (1961) ──
    public const string AchongRate = "PO.SF.CH.Achong.Rate";
    public const string AchongPwh = "PO.SF.CH.Achong.Pwh";
    public const string AchongSize = "PO.SF.CH.Achong.Size";

    // ── Pilehvari (1983) ──
    public const string PilehvariRate = "PO.SF.CH.Pilehvari.Rate";
    public const string PilehvariPwh = "PO.SF.CH.Pilehvari.Pwh";
    public const string PilehvariSize = "PO.SF.CH.Pilehvari.Size";

    // ── Sachdeva (1986) ──
    public const string SachdevaRate = "PO.SF.CH.Sachdeva.Rate";
    public const string SachdevaPwh = "PO.SF.CH.Sachdeva.Pwh";
    public const string SachdevaSize = "PO.SF.CH.Sachdeva.Size";

    // ── Ashford-Pierce (1975) ──
    public const string AshfordPierceRate = "PO.SF.CH.AshfordPierce.Rate";
    public const string AshfordPiercePwh = "PO.SF.CH.AshfordPierce.Pwh";
    public const string AshfordPierceSize = "PO.SF.CH.AshfordPierce.Size";

    // ── Gas ──
    public const string GasRate = "PO.SF.CH.Gas.Rate";
    /// <summary>
    /// The gas group adds a separate sonic-rate entry and a critical-ratio entry, so it holds five
    /// names rather than three.
    /// </summary>
    public const string GasRateSonic = "PO.SF.CH.Gas.Rate.Sonic";
    public const string GasPwh = "PO.SF.CH.Gas.Pwh";
    public const string GasSize = "PO.SF.CH.Gas.Size";
    public const string GasCriticalRatio = "PO.SF.CH.Gas.Rcrit";

    // ── Liquid ──
    public const string LiquidRate = "PO.SF.CH.Liq.Rate";
    /// <summary>
    /// Shares its field name with PipelineFunctionNames.LiquidDeltaP but holds a different value,
    /// so code using both must qualify the class name to get the right one.
    /// </summary>
    public const string LiquidDeltaP = "PO.SF.CH.Liq.dP";
    public const string LiquidSize = "PO.SF.CH.Liq.Size";
}
