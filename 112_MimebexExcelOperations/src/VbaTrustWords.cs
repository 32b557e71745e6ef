namespace Mimebex.Excel.Operations;

/// <summary>The words a workbook's VBA trust facts are reported under — what AccessVBOM, VBAWarnings, and an extension's own value mean — kept apart from the COM reader so the wording is testable without Excel.</summary>
public static class VbaTrustWords
{
    /// <summary>AccessVBOM, from a read the trust centre let through at all; no value means not trusted.</summary>
    public static string ProjectAccess(object value) => value is null ? "not trusted" : value is int flag ? flag == 1 ? "trusted" : "not trusted" : Unread("unexpected AccessVBOM value");

    /// <summary>VBAWarnings, from a read the trust centre let through: 1..4, as the trust centre's own dialog names them.</summary>
    public static string MacroSetting(object value) => value is null ? "not set" : value is int level ? level switch { 1 => "enable all macros", 2 => "disable all macros with notification", 3 => "disable all macros except digitally signed macros", 4 => "disable all macros without notification", _ => Unread($"unrecognized VBAWarnings value {level}") } : Unread("unexpected VBAWarnings value");

    /// <summary>Whether the format can hold code at all, known from the file format number alone.</summary>
    public static string CanHoldMacros(int fileFormat) => fileFormat switch { 18 or 39 or 43 or 50 or 52 or 53 or 55 or 56 => "yes", 46 or 51 or 54 => "no", _ => Unread($"unrecognized format {fileFormat}") };

    /// <summary>
    /// Every unreadable fact shares this shape: Unread("x") gives "not read (x)".
    /// </summary>
    public static string Unread(string reason) => "not read (" + reason + ")";

    /// <summary>
    /// The message nests inside the reason, giving "not read (Excel refused access to the VBA
    /// project (message))".
    /// </summary>
    public static string ProjectRefusal(string message) => Unread("Excel refused access to the VBA project (" + message + ")");
}
