using System;
using System.Collections.Generic;

namespace Mimebex.Eclipse.Common;

/// <summary>
/// Locates keywords and their records in ECLIPSE deck text — line-based, so every positional
/// match maps to a line index of the array <see cref="SplitLines">SplitLines</see> returns.
/// </summary>
public static class EclipseKeywordLocator
{
    #region Segmentation

    /// <summary>
    /// Splits deck text into lines at <c>'\n'</c>; a carriage return of a CRLF break stays at
    /// the end of its line. Empty or null text yields no lines.
    /// </summary>
    public static string[] SplitLines(string text) =>
        string.IsNullOrEmpty(text) ? [] : text.Split('\n');

    #endregion


    #region Location

    /// <summary>
    /// The first line at or after <paramref name="fromLine"/> whose first token is
    /// <paramref name="keyword"/> (case-insensitive — ECLIPSE keywords are case-insensitive).
    /// Returns <c>-1</c> when absent.
    /// </summary>
    public static int FindKeywordLine(string text, string keyword, int fromLine = 0) =>
        FindKeywordLine(SplitLines(text), keyword, fromLine);

    /// <summary>
    /// The first line at or after <paramref name="fromLine"/> whose first token is
    /// <paramref name="keyword"/> (case-insensitive <i>ordinal</i> — ECLIPSE keywords carry no
    /// locale semantics). A token glued to a comment (<c>DIMENS--comment</c>) counts by its part
    /// before the comment opener. Returns <c>-1</c> when absent.
    /// </summary>
    public static int FindKeywordLine(IReadOnlyList<string> lines, string keyword, int fromLine = 0)
    {
        // A null list or blank keyword gives -1 instead of throwing.
        if (lines == null || string.IsNullOrWhiteSpace(keyword))
        {
            return -1;
        }

        // A negative fromLine is clamped to 0. A fromLine at or past the end gives -1.
        for (var i = Math.Max(0, fromLine); i < lines.Count; i++)
        {
            if (string.Equals(FirstToken(lines[i]), keyword, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// The line of <paramref name="name"/>'s record inside the block that opens at
    /// <paramref name="keywordLine"/>, or <c>-1</c>.
    /// </summary>
    public static int FindRecordInBlock(IReadOnlyList<string> lines, int keywordLine, string name)
    {
        if (lines == null || keywordLine < 0 || string.IsNullOrWhiteSpace(name))
        {
            return -1;
        }

        // The scan starts after the keyword line. A keywordLine at or past the end finds nothing.
        for (var i = keywordLine + 1; i < lines.Count; i++)
        {
            var token = FirstToken(lines[i]);
            // Blank and comment-first lines neither match nor end the block.
            if (token == null)
            {
                continue;
            }

            // A token starting with '/' ends the block, so the record is not in it.
            if (token.StartsWith('/'))
            {
                return -1;
            }

            // Quotes are trimmed from both ends, so 'PROD1' and "PROD1" match PROD1.
            if (string.Equals(token.Trim('\'', '"'), name, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// The first whitespace-delimited token of a line, cut at a <c>--</c> comment opener inside
    /// it, or <c>null</c> for a blank or comment-first line — the definition
    /// <see cref="FindKeywordLine(IReadOnlyList{string}, string, int)">FindKeywordLine</see>
    /// and <see cref="FindRecordInBlock"/> match by.
    /// </summary>
    private static string FirstToken(string line)
    {
        var t = line.TrimStart();
        if (t.Length == 0 || t.StartsWith("--", StringComparison.Ordinal))
        {
            return null;
        }

        var end = 0;
        // SplitLines leaves a trailing '\r' on CRLF lines. It is whitespace, so it stops the scan
        // and never joins the token.
        while (end < t.Length && !char.IsWhiteSpace(t[end]))
        {
            end++;
        }

        var word = t[..end];

        // A comment opener terminates the token; everything from it is dropped.
        var comment = word.IndexOf("--", StringComparison.Ordinal);
        // Index 0 cannot occur, because comment-first lines already returned null. For example
        // "DIMENS--x" becomes "DIMENS".
        return comment > 0 ? word[..comment] : word;
    }

    #endregion
}
