using System.Text.RegularExpressions;

namespace Mimebex.Cmg.Io.Sr3.Internal;

/// <summary>What a variable keyword stands for: its name, stored unit and display unit.</summary>
internal readonly record struct Sr3NameInfo(string Keyword, string Name, string Unit, string DisplayUnit);

/// <summary>
/// Resolves variable keywords through <c>General/NameRecordTable</c> (Keyword, Name,
/// Dimensionality) and <c>General/UnitsTable</c> (Index, Internal Unit, Output Unit).
/// A Dimensionality lists UnitsTable indexes separated by '|', a negative one dividing
/// ("3|-1" is unit 3 per unit 1). A per-component keyword is recorded once with a <c>$C</c>
/// suffix (<c>$T</c> per tracer) and stored as <c>KEYWORD(n)</c>, n the 1-based component
/// (tracer) index; it resolves to the component's name.
/// </summary>
internal sealed partial class Sr3NameTable
{
    private readonly Dictionary<string, (string Name, string Dimensionality)> records;
    private readonly Dictionary<int, (string Internal, string Output)> units;
    private readonly IReadOnlyList<string> components;
    private readonly IReadOnlyList<string> tracers;

    private Sr3NameTable(
        Dictionary<string, (string, string)> records,
        Dictionary<int, (string, string)> units,
        IReadOnlyList<string> components,
        IReadOnlyList<string> tracers)
    {
        this.records = records;
        this.units = units;
        this.components = components;
        this.tracers = tracers;
    }

    /// <summary>Either table may be absent; keywords then resolve to themselves, without units.</summary>
    internal static Sr3NameTable Build(
        Sr3CompoundTable? nameRecords,
        Sr3CompoundTable? unitsTable,
        IReadOnlyList<string> components,
        IReadOnlyList<string> tracers)
    {
        var records = new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase);
        for (var r = 0; r < (nameRecords?.Count ?? 0); r++)
        {
            var keyword = nameRecords!.GetString(r, "Keyword");
            // The first record of a keyword wins; blank keywords are padding.
            if (keyword.Length > 0)
            {
                records.TryAdd(keyword, (nameRecords.GetString(r, "Name"), nameRecords.GetString(r, "Dimensionality")));
            }
        }

        var units = new Dictionary<int, (string, string)>();
        for (var r = 0; r < (unitsTable?.Count ?? 0); r++)
        {
            units[unitsTable!.GetInt32(r, "Index")] = (unitsTable.GetString(r, "Internal Unit"), unitsTable.GetString(r, "Output Unit"));
        }

        return new Sr3NameTable(records, units, components, tracers);
    }

    internal Sr3NameInfo Resolve(string keyword)
    {
        if (records.TryGetValue(keyword, out var record))
        {
            return Info(keyword, record.Name, record.Dimensionality);
        }

        var indexed = Indexed().Match(keyword);
        if (indexed.Success && int.TryParse(indexed.Groups["n"].Value, out var n))
        {
            var stem = indexed.Groups["stem"].Value;
            foreach (var (suffix, names) in new[] { ("$C", components), ("$T", tracers) })
            {
                if (records.TryGetValue(stem + suffix, out record))
                {
                    // An index past the name list keeps its number.
                    var label = n >= 1 && n <= names.Count && names[n - 1].Length > 0 ? names[n - 1] : n.ToString();
                    return Info($"{stem}({label})", record.Name.Replace(suffix, $" ({label})"), record.Dimensionality);
                }
            }
        }

        return new Sr3NameInfo(keyword, keyword, string.Empty, string.Empty);
    }

    private Sr3NameInfo Info(string keyword, string name, string dimensionality) =>
        new(keyword, name, Unit(dimensionality, u => u.Internal), Unit(dimensionality, u => u.Output));

    private string Unit(string dimensionality, Func<(string Internal, string Output), string> pick)
    {
        var numerator = new List<string>();
        var denominator = new List<string>();
        foreach (var token in dimensionality.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Index 0 and unknown indexes are dimensionless.
            if (int.TryParse(token, out var index) && units.TryGetValue(Math.Abs(index), out var unit) && index != 0)
            {
                (index > 0 ? numerator : denominator).Add(pick(unit));
            }
        }

        var top = numerator.Count > 0 ? string.Join("*", numerator) : denominator.Count > 0 ? "1" : string.Empty;
        return denominator.Count > 0 ? $"{top}/{string.Join("/", denominator)}" : top;
    }

    [GeneratedRegex(@"^(?<stem>.+)\((?<n>\d+)\)$", RegexOptions.CultureInvariant)]
    private static partial Regex Indexed();
}
