using System;

namespace Mimebex.Excel.Core.Snapshots;

// "_xlfn." (future functions — e.g. "_xlfn.CONCAT("), "_xlfn._xlws." (FILTER) and "_xlpm." ship on
// the FORMULA2 wire; every COM formula SETTER requires their absence — Range.Formula stores the
// string as typed and corrupts the data: =CONCAT(...) evaluates as #NAME?, and a stored
// "_xlfn._xlws.FILTER(...)" displays literally without evaluating (sole observed corruption).
// Formula2 INPUT cannot be stripped — its whole vocabulary carries the prefixes, so it would no
// longer be data the OUTPUT side produces. Single definition for every COM formula setter (Range,
// name, CF, validation).
public static class ExcelFormulaPrefixes
{
    /// <summary>
    /// The longer prefix goes first, because stripping "_xlfn." first would leave "_xlws.FILTER("
    /// behind. Matching ignores case, and null becomes an empty string.
    /// </summary>
    public static string Strip(string formula) => (formula ?? string.Empty)
        .Replace("_xlfn._xlws.", "", StringComparison.OrdinalIgnoreCase)
        .Replace("_xlfn.", "", StringComparison.OrdinalIgnoreCase)
        .Replace("_xlpm.", "", StringComparison.OrdinalIgnoreCase);
}
