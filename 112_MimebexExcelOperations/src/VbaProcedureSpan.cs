namespace Mimebex.Excel.Operations;

/// <summary>Locates procedures in a module's code by declaration and by the matching end line rather than by counting lines down from a start line. Kept apart from the COM reader so the rule is testable without Excel.</summary>
public static class VbaProcedureSpan
{
    /// <summary>Every procedure named by a name, with the line its comment leads at, its own declaration line, and its own last line — zero-based, into the lines of the code.</summary>
    public static IReadOnlyList<Hit> Find(string code, string name)
    {
        string[] lines = VbaProcedureComment.Lines(code ?? "");
        // A blank name finds nothing, even in code that declares procedures.
        if (string.IsNullOrWhiteSpace(name)) return [];
        var found = new List<Hit>();
        for (int declaration = 0; declaration < lines.Length; declaration++)
        {
            // Commented-out declarations are never taken as procedures.
            if (VbaProcedureComment.IsComment(lines[declaration])) continue;
            string kind = DeclarationKind(lines[declaration], name);
            if (kind == null) continue;
            // Get, Let and Set all close with End Property.
            string end = kind == "Sub" ? "END SUB" : kind == "Function" ? "END FUNCTION" : "END PROPERTY";
            int last = declaration;
            // Takes the first matching end line. When none follows, last stays on the declaration,
            // so the hit covers that line alone.
            for (int j = declaration + 1; j < lines.Length; j++)
                if (string.Equals(lines[j].Trim(), end, StringComparison.OrdinalIgnoreCase)) { last = j; break; }
            // The comment walk cannot reach back into an earlier procedure, because its End line
            // is not a comment.
            found.Add(new Hit(kind, VbaProcedureComment.Start(lines, declaration), declaration, last));
            // Resumes scanning after the end line, so declarations inside a span are never
            // reported.
            declaration = last;
        }
        return found;
    }

    /// <summary>One procedure found: its kind, the line its comment starts on, its declaration line and its last line. A name can occur twice in a module with only the kind to tell the two apart.</summary>
    public readonly record struct Hit(string Kind, int Comment, int Body, int Last);

    /// <summary>The text of the chosen definition, its leading comment included. Null when the name found no definition, or found more than one kind and the caller did not choose among them.</summary>
    public static string Deleted(string code, string name, string kind)
    {
        string[] lines = VbaProcedureComment.Lines(code ?? "");
        IReadOnlyList<Hit> found = Find(code, name);
        // With no kind given, two procedures of the same kind under one name are refused as
        // ambiguous.
        if (!VbaProcedureChoice.TryChoose([.. found.Select(hit => hit.Kind)], kind, out string chosen, out _)) return null;
        // chosen is always one of the found kinds, so First cannot throw here. When a kind is
        // repeated, the earliest in the module is returned.
        Hit hit = found.First(item => item.Kind == chosen);
        // The range includes the end line. Lines are rejoined with "\n", so CRLF code comes back
        // LF-only.
        return string.Join("\n", lines[hit.Comment..(hit.Last + 1)]);
    }

    /// <summary>Whether a line declares a procedure of the given name — the optional access modifiers or a <c>Static</c> in front of it, then one of <c>Sub</c>/<c>Function</c>/<c>Property Get|Let|Set</c>, then the name as far as a signature's own opening.</summary>
    private static string DeclarationKind(string line, string name)
    {
        // Whitespace is collapsed so "Public<tab> Sub" still matches. Upper-casing makes the name
        // match ignore case.
        string text = System.Text.RegularExpressions.Regex.Replace(line.Trim().ToUpperInvariant(), @"\s+", " ");
        foreach (string prefix in new[] { "PUBLIC ", "PRIVATE ", "FRIEND " }) if (text.StartsWith(prefix, StringComparison.Ordinal)) text = text[prefix.Length..];
        // Static is accepted only after the access modifier, as in "Private Static Sub".
        if (text.StartsWith("STATIC ", StringComparison.Ordinal)) text = text["STATIC ".Length..];
        string wanted = name.Trim().ToUpperInvariant();
        foreach ((string opening, string kind) in new (string Opening, string Kind)[] { ("PROPERTY GET ", "Get"), ("PROPERTY LET ", "Let"), ("PROPERTY SET ", "Set"), ("FUNCTION ", "Function"), ("SUB ", "Sub") })
        {
            if (!text.StartsWith(opening, StringComparison.Ordinal)) continue;
            string rest = text[opening.Length..];
            // The name must end the line or be followed by a blank or "(". This way "Sub Foo" is
            // not found inside "Sub FooBar()".
            if (rest == wanted || rest.StartsWith(wanted + " ", StringComparison.Ordinal) || rest.StartsWith(wanted + "(", StringComparison.Ordinal)) return kind;
        }
        return null;
    }
}
