using System;

namespace Mimebex.Excel.Core.Snapshots;

/// <summary>
/// Shared quote-span logic for the formula-store prefix rule: <c>_xlfn.</c>/<c>_xlws.</c>/<c>_xlpm.</c>
/// are stored-formula prefixes ONLY outside string literals (a quoted &quot;_xlfn.x&quot; is LITERALLY that
/// text — stripping it corrupts data). Callers blank the contents of quoted spans through this before
/// matching.
/// </summary>
public static class ExcelFormulaQuotes
{
    /// <summary>
    /// Index of the CLOSING quote of the quoted span starting at <paramref name="start"/> (a quote char):
    /// a doubled quote (<c>""</c>) is an escaped quote char and does NOT close; the last index as fallback.
    /// Walking one span per loop iteration keeps the caller's scan LINEAR (a mid-loop resume inside the
    /// span re-scans a nested char, e.g. <c>&quot;&quot;&quot;</c>, and goes O(n&#178;)).
    /// </summary>
    public static int SkipQuoted(string text, int start)
    {
        ArgumentNullException.ThrowIfNull(text);
        // start must index a quote char. That char alone closes the span, so an apostrophe inside
        // "..." does not end it.
        char quote = text[start];
        for (var i = start + 1; i < text.Length; i++)
        {
            if (text[i] != quote) continue;
            // In "a""b" the inner pair is an escaped quote and is skipped, and the last quote
            // closes the span.
            if (i + 1 < text.Length && text[i + 1] == quote) { i++; continue; }
            return i;
        }
        // An unclosed span runs to the end of the text.
        return text.Length - 1;
    }

    /// <summary>
    /// The text with the contents of every quoted span blanked to spaces (the quote chars themselves are
    /// kept); all indices stay aligned with the input. LINEAR, one walk. The input string is never
    /// mutated; when no quote char is present the input is returned as-is.
    /// </summary>
    public static string Blank(string formula)
    {
        // Null returns an empty string. With no quote char, the same instance comes back.
        if (string.IsNullOrEmpty(formula) || formula.IndexOfAny(new[] { '"', '\'' }) < 0) return formula ?? string.Empty;
        var masked = formula.ToCharArray();
        for (var i = 0; i < masked.Length; i++)
        {
            if (masked[i] != '"' && masked[i] != '\'') continue;
            int end = SkipQuoted(formula, i);
            // ="ab"&x becomes ="  "&x, which keeps the same length and indices.
            for (var j = i + 1; j < end; j++) masked[j] = ' ';
            i = end;                                               // next span starts past the closing quote
        }
        return new string(masked);
    }
}
