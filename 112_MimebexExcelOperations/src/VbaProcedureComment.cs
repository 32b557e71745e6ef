namespace Mimebex.Excel.Operations;

/// <summary>The lines above a procedure's declaration that count as its comment, kept apart from the COM reader so the rule is testable without one. Only the unbroken run directly above the declaration is taken, since anything further up belongs to the procedure the blank line separates it from, or to the module.</summary>
public static class VbaProcedureComment
{
    /// <summary>Whether a line is a comment. <c>Rem</c> alone would take any word it starts, so the word must stand by itself: end of line or a blank follows it.</summary>
    public static bool IsComment(string line)
    {
        ReadOnlySpan<char> trimmed = line.AsSpan().Trim();
        // An apostrophe after indentation still marks a comment.
        if (trimmed.Length > 0 && trimmed[0] == '\'') return true;
        // The case of "Rem" is ignored. "Rem" alone or "REM note" counts as a comment, but "Remark
        // = 1" does not.
        return trimmed.StartsWith("Rem", StringComparison.OrdinalIgnoreCase)
            && (trimmed.Length == 3 || char.IsWhiteSpace(trimmed[3]));
    }

    /// <summary>The first line of the comment leading a declaration on the given zero-based line — the declaration's own line itself when nothing leads it.</summary>
    public static int Start(IReadOnlyList<string> lines, int declaration)
    {
        ArgumentNullException.ThrowIfNull(lines);
        int first = declaration;
        while (first > 0 && IsComment(lines[first - 1])) first--;
        return first;
    }

    /// <summary>Whether a definition's own text opens with a comment, blank lines before it aside.</summary>
    public static bool Leads(string code)
    {
        foreach (string line in Lines(code ?? ""))
        {
            // Blank lines are skipped, and the first non-blank line alone decides.
            if (string.IsNullOrWhiteSpace(line)) continue;
            return IsComment(line);
        }
        return false;
    }

    /// <summary>The lines of a captured comment that the comment a definition leads with does not already hold, matching on the line's own text once both sides are trimmed — a CRLF-delivered module keeps a trailing carriage return the comment's own lines never carried.</summary>
    public static IReadOnlyList<string> Removed(IEnumerable<string> comment, string code)
    {
        ArgumentNullException.ThrowIfNull(comment);
        // Takes the leading block of comment lines, allowing blanks inside it, with each line
        // trimmed. Matching is ordinal, so a comment that differs only in case counts as removed.
        HashSet<string> kept = Lines(code ?? "").SkipWhile(string.IsNullOrWhiteSpace).TakeWhile(line => IsComment(line) || string.IsNullOrWhiteSpace(line)).Select(line => line.Trim()).ToHashSet(StringComparer.Ordinal);
        // Returned lines keep their indentation but lose any trailing carriage return.
        return comment.Select(line => line.TrimEnd('\r')).Where(line => !kept.Contains(line.Trim())).ToList();
    }

    /// <summary>The lines of a multi-line string, the carriage return CRLF-delivered text puts at every line's end left off — a comment is compared on the text a reader reports, and only the same text is reported again.</summary>
    public static string[] Lines(string text) => text.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
}
