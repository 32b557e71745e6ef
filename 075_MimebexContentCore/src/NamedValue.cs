using System.Globalization;

namespace Mimebex.Content.Core;

/// <summary>A single named argument of a skill card: <c>MAX_HALF=2</c>, <c>VISCHANGE="SET CELL(E1,#FF0000)"</c>, <c>SOLVING=TRUE</c>.</summary>
/// <param name="Name">Uppercase by convention.</param>
/// <param name="Value">A <see cref="double"/> for a number, a <see cref="bool"/> for a boolean, a <see cref="string"/> for text.</param>
public sealed record NamedValue(string Name, object Value)
{
    /// <summary>Parses a skill's named-argument section, e.g. <c>MAX_HALF=2; VISCHANGE="SET CELL(E1,#FF0000)"</c>.</summary>
    /// <remarks>
    /// The text between quotes may contain <c>;</c>, so the splitter tracks quote state.
    /// </remarks>
    public static IReadOnlyList<NamedValue> ParseList(string text)
    {
        var values = new List<NamedValue>();

        // A null input is read as empty and yields an empty list rather than throwing.
        foreach (var entry in Entries(text ?? ""))
        {
            var at = entry.IndexOf('=');
            // Only the first '=' splits, so A="x=y" keeps "x=y" as its value. A missing '=' or a
            // leading '=' leaves the name empty and fails below.
            var name = at > 0 ? entry[..at].Trim() : "";
            var rawValue = at > 0 ? entry[(at + 1)..].Trim() : "";

            if (name.Length == 0 || rawValue.Length == 0)
            {
                throw new FormatException($"'{entry}' is not name=value.");
            }

            // The quote check runs before TRUE/FALSE and number parsing, so "TRUE" or "2" in
            // quotes stays text. A lone '"' is too short to count as quoted and falls through to
            // the error.
            if (rawValue.Length >= 2 && rawValue[0] == '"' && rawValue[^1] == '"')
            {
                values.Add(new NamedValue(name, rawValue[1..^1]));
            }
            else if (rawValue.Equals("TRUE", StringComparison.OrdinalIgnoreCase)
                || rawValue.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
            {
                values.Add(new NamedValue(name, rawValue.Equals("TRUE", StringComparison.OrdinalIgnoreCase)));
            }
            else if (double.TryParse(rawValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                values.Add(new NamedValue(name, number));
            }
            else
            {
                throw new FormatException(
                    $"'{entry}': the value is neither a number, TRUE/FALSE nor \"quoted text\".");
            }
        }

        return values;
    }

    /// <summary>Inverse of <see cref="ParseList"/> for a single entry: <c>NAME=value</c>.</summary>
    public override string ToString()
    {
        var rendered = Value switch
        {
            string text => $"\"{text}\"",
            bool flag => flag ? "TRUE" : "FALSE",
            _ => Convert.ToString(Value, CultureInfo.InvariantCulture)!,
        };

        return $"{Name}={rendered}";
    }

    /// <summary>Splits on <c>;</c> and trims Whitespaces, ignoring <c>;</c> within <c>"..."</c>-quoted text.</summary>
    private static IEnumerable<string> Entries(string text)
    {
        var start = 0;
        var quoted = false;

        // The loop runs one step past the end so the final entry, which has no trailing ';', is
        // still emitted.
        for (var i = 0; i <= text.Length; i++)
        {
            if (i < text.Length && text[i] == '"')
            {
                // Each '"' toggles the quoted state, so a ';' between a pair of quotes never ends
                // an entry.
                quoted = !quoted;
            }
            else if (i == text.Length || (text[i] == ';' && !quoted))
            {
                var entry = text[start..i].Trim();

                // Empty pieces from ";;" or a trailing ';' are dropped instead of reaching the
                // name=value check.
                if (entry.Length > 0)
                {
                    yield return entry;
                }

                start = i + 1;
            }
        }
    }
}
