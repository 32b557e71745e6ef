namespace Mimebex.Excel.Core.Compatibility;

/// <summary>
/// Which of the newer (post-2016) Excel functions the running Excel lacks: the ones the start-up
/// probe found missing, plus the ones a setting says to assume missing. Until a probe runs (no
/// Excel), nothing counts as missing unless assumed. Names compare without regard to case.
/// </summary>
public static class RunningExcelFunctions
{
    /// <summary>The functions the probe asks Excel about.</summary>
    public static readonly IReadOnlyList<string> Probed =
    [
        "LET", "LAMBDA", "XLOOKUP", "XMATCH", "FILTER", "SORT", "SORTBY", "UNIQUE", "SEQUENCE", "RANDARRAY",
        "MAP", "REDUCE", "SCAN", "MAKEARRAY", "BYROW", "BYCOL", "ISOMITTED",
        "VSTACK", "HSTACK", "TAKE", "DROP", "CHOOSEROWS", "CHOOSECOLS", "TOCOL", "TOROW",
        "WRAPROWS", "WRAPCOLS", "EXPAND", "TEXTSPLIT", "TEXTBEFORE", "TEXTAFTER",
    ];

    private static readonly Lock Gate = new();
    private static HashSet<string> _probedMissing = new(StringComparer.OrdinalIgnoreCase);
    private static HashSet<string> _assumedMissing = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Asks Excel about each function in <see cref="Probed"/> by evaluating <c>=NAME()</c>:
    /// <paramref name="isMissing"/> answers whether that evaluation came back as #NAME?. Keeps and
    /// returns the missing ones, in probe order. A probe that throws counts as present.
    /// </summary>
    public static IReadOnlyList<string> Probe(Func<string, bool> isMissing)
    {
        ArgumentNullException.ThrowIfNull(isMissing);
        var missing = new List<string>();
        foreach (var name in Probed)
        {
            try
            {
                if (isMissing($"={name}()"))
                    missing.Add(name);
            }
            catch (Exception)
            {
                // Excel refused the evaluation itself; that says nothing about the name.
            }
        }

        using (Gate.EnterScope())
        {
            _probedMissing = new HashSet<string>(missing, StringComparer.OrdinalIgnoreCase);
        }

        return missing;
    }

    /// <summary>
    /// Treats <paramref name="names"/> as missing whatever the probe found (entries are trimmed;
    /// blank ones are ignored). Replaces the names assumed before.
    /// </summary>
    public static void Assume(IEnumerable<string> names)
    {
        var assumed = new HashSet<string>(
            (names ?? []).Select(n => n?.Trim() ?? string.Empty).Where(n => n.Length > 0),
            StringComparer.OrdinalIgnoreCase);
        using (Gate.EnterScope())
        {
            _assumedMissing = assumed;
        }
    }

    /// <summary>The functions of <paramref name="needed"/> that the running Excel lacks, in their given order, each once.</summary>
    public static IReadOnlyList<string> MissingOf(IEnumerable<string> needed)
    {
        HashSet<string> probed, assumed;
        using (Gate.EnterScope())
        {
            probed = _probedMissing;
            assumed = _assumedMissing;
        }

        return (needed ?? [])
            .Where(n => n is not null && (probed.Contains(n.Trim()) || assumed.Contains(n.Trim())))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
