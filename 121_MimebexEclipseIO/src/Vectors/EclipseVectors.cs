namespace Mimebex.Eclipse.Vectors;

/// <summary>
/// Plain-words meanings of ECLIPSE summary mnemonics: the family letter, then the quantity
/// (FOPR = Field + oil production rate), with a trailing H marking the history vector.
/// </summary>
public static class EclipseVectors
{
    private static readonly Dictionary<string, string> Quantities = new(StringComparer.OrdinalIgnoreCase)
    {
        ["OPR"] = "oil production rate",
        ["WPR"] = "water production rate",
        ["GPR"] = "gas production rate",
        ["LPR"] = "liquid production rate",
        ["OPT"] = "oil production total",
        ["WPT"] = "water production total",
        ["GPT"] = "gas production total",
        ["LPT"] = "liquid production total",
        ["WIR"] = "water injection rate",
        ["GIR"] = "gas injection rate",
        ["WIT"] = "water injection total",
        ["GIT"] = "gas injection total",
        ["WCT"] = "water cut",
        ["GOR"] = "gas-oil ratio",
        ["WGR"] = "water-gas ratio",
        ["GLR"] = "gas-liquid ratio",
        ["BHP"] = "bottom-hole pressure",
        ["THP"] = "tubing-head pressure",
        ["PR"] = "pressure",
        ["OIP"] = "oil in place",
        ["GIP"] = "gas in place",
        ["WIP"] = "water in place",
    };

    private static readonly Dictionary<string, string> Whole = new(StringComparer.OrdinalIgnoreCase)
    {
        ["TIME"] = "Simulation time",
        ["YEARS"] = "Simulation time in years",
        ["DAY"] = "Day of the month",
        ["MONTH"] = "Month",
        ["YEAR"] = "Year",
        ["DATE"] = "Calendar date",
    };

    /// <summary>The meaning of <paramref name="mnemonic"/>, or null when it is not known.</summary>
    public static string? Meaning(string? mnemonic)
    {
        var name = mnemonic?.Trim() ?? string.Empty;
        if (Whole.TryGetValue(name, out var whole))
        {
            return whole;
        }

        var group = EclipseVectorGroups.Of(name);
        if (group == null || name.Length < 2)
        {
            return null;
        }

        var quantity = name[1..];
        if (Quantities.TryGetValue(quantity, out var meaning))
        {
            return $"{group.Subject} {meaning}";
        }

        // WOPRH: the history (observed) twin of WOPR.
        return quantity.Length > 1 && quantity.EndsWith('H') && Quantities.TryGetValue(quantity[..^1], out meaning)
            ? $"{group.Subject} {meaning} (history)"
            : null;
    }
}
