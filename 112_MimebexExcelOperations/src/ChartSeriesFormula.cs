namespace Mimebex.Excel.Operations;

/// <summary>Reads the range arguments out of a chart series' SERIES formula.</summary>
public static class ChartSeriesFormula
{
    /// <summary>The formula's second and third arguments — categories and values — each null when missing, a literal array, or a quoted text.</summary>
    public static (string, string) Parse(string formula)
    {
        List<string> arguments = Arguments(formula);
        // ElementAtOrDefault yields null for arguments the formula lacks, and Range maps that null
        // to null.
        return (Range(arguments.ElementAtOrDefault(1)), Range(arguments.ElementAtOrDefault(2)));
    }

    /// <summary>The formula's fifth argument, the bubble sizes, when it is a range.</summary>
    public static string BubbleSizes(string formula) => Range(Arguments(formula).ElementAtOrDefault(4));

    private static List<string> Arguments(string formula)
    {
        if (string.IsNullOrWhiteSpace(formula)) return [];
        // The leading "=" is optional, and TrimStart drops any run of them.
        string text = formula.Trim().TrimStart('=');
        int open = text.IndexOf('(');
        // Only SERIES(...) is read, with its name in any case. Anything else gives no arguments,
        // so every range comes back null.
        if (open < 0 || !text.EndsWith(')') || !text[..open].Trim().Equals("SERIES", StringComparison.OrdinalIgnoreCase)) return [];
        return Split(text[(open + 1)..^1]);
    }

    private static string Range(string argument)
    {
        string text = argument?.Trim();
        // "{1,2,3}" and "\"Q1\"" give null, while "Sheet1!$A$2:$A$5" is kept as written.
        return !string.IsNullOrEmpty(text) && !text.StartsWith('{') && !text.StartsWith('"') ? text : null;
    }

    /// <summary>Splits on the commas that stand outside quotes, parentheses and braces.</summary>
    private static List<string> Split(string arguments)
    {
        var parts = new List<string>();
        int start = 0;
        int depth = 0;
        char? quote = null;
        for (int i = 0; i < arguments.Length; i++)
        {
            char c = arguments[i];
            if (quote.HasValue)
            {
                if (c == quote) quote = null;
                continue;
            }
            switch (c)
            {
                case '"':
                // Single quotes cover quoted sheet names such as 'Q1, Q2'!$A$1, whose comma must
                // not split the argument.
                case '\'':
                    quote = c;
                    break;
                case '(':
                case '{':
                    depth++;
                    break;
                case ')':
                case '}':
                    depth--;
                    break;
                // Commas inside parentheses stay put, so a union like (Sheet1!$A$1,Sheet1!$A$3)
                // remains one argument.
                case ',' when depth == 0:
                    parts.Add(arguments[start..i]);
                    start = i + 1;
                    break;
            }
        }
        // The last piece is always added. "=SERIES(,Sheet1!$A$2:$A$4,Sheet1!$B$2:$B$4,1)" gives
        // "", the two ranges, and "1".
        parts.Add(arguments[start..]);
        return parts;
    }
}
