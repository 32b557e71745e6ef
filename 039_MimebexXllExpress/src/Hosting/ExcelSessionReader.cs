using System.Globalization;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using Mimebex.Logging.Framework;

namespace Mimebex.XllExpress.Hosting;

/// <summary>
/// Reads the session snapshot's Excel fields off the live instance: version, build, UI language,
/// the decimal and list separators, and whether system separators are used. Every Excel read
/// is best-effort — a failing read yields an empty field rather than throwing.
/// </summary>
internal static class ExcelSessionReader
{
    // msoLanguageIDUI: the language of Excel's user interface.
    private const int MsoLanguageIdUi = 2;

    /// <summary>Reads the snapshot off a live Excel Application.</summary>
    /// <param name="app">The live Excel application.</param>
    /// <param name="missingFunctions">The probe results, carried through untouched.</param>
    public static ExcelSessionInfo Read(Application app, IReadOnlyList<string> missingFunctions) =>
        new(Field(() => app.Version),
            Field(() => Convert.ToString(app.Build, CultureInfo.InvariantCulture)),
            Environment.Is64BitProcess ? "64-bit" : "32-bit",
            Field(() => UiLanguage(app)),
            Field(() => (string)app.International[XlApplicationInternational.xlDecimalSeparator]),
            Field(() => (string)app.International[XlApplicationInternational.xlListSeparator]),
            Field(() => app.UseSystemSeparators ? "on" : "off"),
            CultureInfo.CurrentCulture.Name,
            missingFunctions.Count == 0 ? "none" : string.Join(",", missingFunctions));

    // LanguageSettings.LanguageID(msoLanguageIDUI), read late-bound.
    private static string UiLanguage(Application app)
    {
        // LanguageID is an indexed property, so it is invoked late-bound with msoLanguageIDUI as
        // its argument.
        object languageSettings = app.LanguageSettings;
        // The ID is formatted with the invariant culture, so the field doesn't vary with the
        // current culture.
        return Convert.ToString(
            languageSettings.GetType().InvokeMember(
                "LanguageID",
                BindingFlags.GetProperty,
                null,
                languageSettings,
                new object[] { MsoLanguageIdUi }),
            CultureInfo.InvariantCulture);
    }

    // Best-effort read: a failing read yields an empty field rather than throwing.
    private static string Field(Func<string> read)
    {
        try
        {
            // A null read gives the same empty field as a failed read.
            return read() ?? string.Empty;
        }
        catch (Exception)
        {
            // Any exception, including a COM failure from Excel, ends up as an empty field.
            return string.Empty;
        }
    }
}
