namespace Mimebex.Logging.Framework
{
    /// <summary>
    /// Diagnostic snapshot of the host Excel session and user locale, captured once per
    /// session for low-cardinality correlation in logs and Application Insights.
    /// UI language and decimal/list separators are system-driven and TCG function behavior
    /// is locale sensitive, so these explain many "works in Excel, not in TCG" reports.
    /// </summary>
    public sealed record ExcelSessionInfo(
        string ExcelVersion,
        string ExcelBuild,
        string Bitness,
        string UiLanguage,
        string DecimalSeparator,
        string ListSeparator,
        string UseSystemSeparators,
        string Culture,
        string MissingFunctions);
}
