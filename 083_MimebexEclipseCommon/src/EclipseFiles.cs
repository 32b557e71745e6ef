/*
 * Classifies file paths as ECLIPSE deck input, case roots or simulator output by extension alone.
 * Input checks compare Path.GetExtension with fixed lists, ignoring case ordinally. Output checks
 * match it against one regular expression assembled by reflection from every property marked with
 * OutputAttribute. Dotted literals and numbered-series fragments share that alternation, and the
 * expression is built on the first IsOutput call and then reused.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Mimebex.Eclipse.Common;

public static class EclipseFiles
{
    #region Input extensions

    /// <summary>
    /// Case-root extension, read by RootDeckExtensions and through it InputExtensions when the
    /// static fields initialize.
    /// </summary>
    public static string Data => ".DATA";

    /// <summary>Extensions that begin an ECLIPSE case — currently just <see cref="Data"/>;
    /// a bare <c>*.GRDECL</c> is not a case root.</summary>
    public static readonly ImmutableArray<string> RootDeckExtensions = [Data];

    /// <summary>Companion extensions an ECLIPSE deck <c>INCLUDE</c>s: <c>*.INC</c>,
    /// <c>*.GRDECL</c>, <c>*.PVO</c>, <c>*.RCP</c>, <c>*.VFP</c>, <c>*.SCH</c>,
    /// <c>*.SCHEDULE</c> and <c>*.SOLUTION</c>.</summary>
    public static readonly ImmutableArray<string> DeckPartExtensions =
    [
        Inc, Grdecl, Pvo, Rcp, Vfp, Sch, Schedule, Solution,
    ];

    /// <summary>
    /// The text extensions of an ECLIPSE deck: every <see cref="RootDeckExtensions"/> entry
    /// plus every <see cref="DeckPartExtensions"/> entry.
    /// </summary>
    public static readonly ImmutableArray<string> InputExtensions = [.. RootDeckExtensions, .. DeckPartExtensions];

    /// <summary>
    /// The deck part extensions below feed DeckPartExtensions as plain literals compared for
    /// equality; they carry no OutputAttribute, so IsOutput never matches them.
    /// </summary>
    public static string Inc => ".INC";

    public static string Grdecl => ".GRDECL";

    public static string Pvo => ".PVO";

    public static string Rcp => ".RCP";

    public static string Vfp => ".VFP";

    public static string Sch => ".SCH";

    public static string Schedule => ".SCHEDULE";

    public static string Solution => ".SOLUTION";

    /// <summary>
    /// Whether <paramref name="path"/> has a case-root extension (<c>.DATA</c>; case-insensitive).
    /// A bare <c>.GRDECL</c> is <b>not</b> a root.
    /// </summary>
    public static bool IsRootDeck(string path) => HasExtensionIn(path, RootDeckExtensions);

    /// <summary>Whether <paramref name="path"/> is an ECLIPSE deck text file
    /// (case-insensitive).</summary>
    public static bool IsDeckText(string path) => HasExtensionIn(path, InputExtensions);

    /// <summary>
    /// Matches the extension against every OutputAttribute entry, ignoring case: "CASE.unrst"
    /// yields ".unrst", which matches ".UNRST".
    /// </summary>
    public static bool IsOutput(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        // A path without an extension yields an empty string, which no alternative matches because
        // each needs a dot plus several more characters.
        return OutputExtensionPattern.Value.IsMatch(Path.GetExtension(path));
    }

    /// <summary>
    /// A path is a companion if either the deck-text set or the output pattern accepts it.
    /// </summary>
    public static bool IsDeckCompanion(string path) => IsDeckText(path) || IsOutput(path);

    private static bool HasExtensionIn(string path, ImmutableArray<string> extensions)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        // Path.GetExtension keeps only the last dot-suffix, so "BASE.PART.DATA" is checked as
        // ".DATA" and "BASE." as an empty string that equals no entry.
        var extension = Path.GetExtension(path);
        return extensions.Any(e => string.Equals(e, extension, System.StringComparison.OrdinalIgnoreCase));
    }

    #endregion

    #region Output extensions

    /// <summary>
    /// Each Output-marked value becomes a regex fragment, so the leading dot of a literal like
    /// ".RSM" matches any single character, including the dot GetExtension returns.
    /// </summary>
    [Output]
    public static string Rsm => ".RSM";

    [Output]
    public static string Prt => ".PRT";

    [Output]
    public static string Dbg => ".DBG";

    [Output]
    public static string Msg => ".MSG";

    [Output]
    public static string Smspec => ".SMSPEC";

    [Output]
    public static string Grid => ".GRID";

    [Output]
    public static string Egrid => ".EGRID";

    [Output]
    public static string Fegrid => ".FEGRID";

    [Output]
    public static string Init => ".INIT";

    /// <summary>
    /// Numbered-series fragment: its caret is trimmed before joining, leaving ".J[0-9]{4}", which
    /// matches ".J0001" but not ".J12" or ".J00001".
    /// </summary>
    [Output]
    public static string J0000 => @"^.J[0-9]{4}";

    [Output]
    public static string Opt => ".OPT";

    [Output]
    public static string Log => ".LOG";

    [Output]
    public static string Unrst => ".UNRST";

    [Output]
    public static string Unsmry => ".UNSMRY";

    [Output]
    public static string Save => ".SAVE";

    [Output]
    public static string Fflux => ".FFLUX";

    [Output]
    public static string Flgr => ".FLGR";

    [Output]
    public static string Frft => ".FRFT";

    [Output]
    public static string Fhmd => ".FHMD";

    [Output]
    public static string Fgrft => ".FGRFT";

    [Output]
    public static string Frsspec => ".FRSSPEC";

    [Output]
    public static string Finspec => ".FINSPEC";

    [Output]
    public static string Fopt => ".FOPT";

    [Output]
    public static string Funsmry => ".FUNSMRY";

    [Output]
    public static string Fsmspec => ".FSMSPEC";

    [Output]
    public static string Fgrid => ".FGRID";

    [Output]
    public static string Finit => ".FINIT";

    [Output]
    public static string Funrst => ".FUNRST";

    [Output]
    public static string Fsave => ".FSAVE";

    [Output]
    public static string Eclend => ".ECLEND";

    [Output]
    public static string Flux => ".FLUX";

    [Output]
    public static string Lgr => ".LGR";

    [Output]
    public static string Rft => ".RFT";

    [Output]
    public static string Hmd => ".HMD";

    [Output]
    public static string Grft => ".GRFT";

    [Output]
    public static string Rsspec => ".RSSPEC";

    [Output]
    public static string Inspec => ".INSPEC";

    [Output]
    public static string Infostep => ".INFOSTEP";

    [Output]
    public static string Infoiter => ".INFOITER";

    [Output]
    public static string Esmry => ".ESMRY";

    /// <summary>
    /// Builds a new list on every read; it names only some output entries, and IsOutput does not
    /// consult it.
    /// </summary>
    public static List<string> OutputExt =>
    [
        Dbg,
        Eclend,
        Egrid,
        Fflux,
        Flux,
        Fnnnn,
        Init,
        Inspec,
        Msg,
        Prt,
        Rsm,
        Rsspec,
        Save,
        Unrst,
        X0000,
        Smspec,
        Fsmspec,
        S0000,
        A0000,
        Unsmry,
        Funsmry,
    ];

    /// <summary>
    /// These fragments follow the same four-digit rule: ".S0003" matches the S series, while
    /// ".S003" matches nothing.
    /// </summary>
    [Output]
    public static string X0000 => @"^.X[0-9]{4}";

    [Output]
    public static string Y0000 => @"^.Y[0-9]{4}";

    [Output]
    public static string Z0000 => @"^.Z[0-9]{4}";

    [Output]
    public static string S0000 => @"^.S[0-9]{4}";

    [Output]
    public static string T0000 => @"^.T[0-9]{4}";

    [Output]
    public static string U0000 => @"^.U[0-9]{4}";

    [Output]
    public static string A0000 => @"^.A[0-9]{4}";

    [Output]
    public static string Fnnnn => @"^.F[0-9]{4}";

    /// <summary>
    /// Collects the values of public properties carrying OutputAttribute; GetValue(null) reads the
    /// static getters, while fields and unmarked properties such as OutputExt are left out.
    /// </summary>
    public static List<string> GetOutputExtensions() =>
        typeof(EclipseFiles)
            .GetProperties()
            .Where(prop => System.Attribute.IsDefined(prop, typeof(OutputAttribute)))
            .Select(prop => prop.GetValue(null)!.ToString()!)
            .ToList();

    /// <summary>
    /// Created on the first IsOutput call by Lazy's default thread-safe mode, and compiled because
    /// every later path reuses it.
    /// </summary>
    private static readonly Lazy<Regex> OutputExtensionPattern = new(() =>
    {
        // Carets are trimmed and the whole alternation is anchored once, so
        // "^(?:.RSM|...|.J[0-9]{4})$" must match the entire extension rather than a substring.
        var pattern = "^(?:" +string.Join("|", GetOutputExtensions().Select(e => e.TrimStart('^')))+ ")$";
        return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    });

    #endregion


    #region GRID extensions

    /// <summary>
    /// Grid file extensions.
    /// </summary>
    public static readonly string[] GridExtensions =
    [
        Egrid,
        Fegrid,
    ];

    #endregion
}
