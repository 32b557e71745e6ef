namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>A run's own writable state, copyable without touching the flowsheet.</summary>
/// <remarks>
/// Every output field maps an edge or port to its stream, and <see cref="Units"/>
/// maps a name to the unit's report. <see cref="CopyFrom"/> replaces those entry for entry,
/// and <see cref="Clone"/> copies a state into a new one, so a run can start from a previous
/// answer without sharing its dictionaries.
/// </remarks>
internal sealed class SweepState
{
    public Dictionary<FlowsheetEdge, MaterialStream> Material { get; } = new();
    public Dictionary<FlowsheetEdge, EnergyStream> Energy { get; } = new();
    public Dictionary<PortAddress, MaterialStream> MaterialProducts { get; } = new();
    public Dictionary<PortAddress, EnergyStream> EnergyProducts { get; } = new();
    public Dictionary<string, SolvedUnit> Units { get; } = new(StringComparer.Ordinal);
    public List<string> UnitOrder { get; } = new();
    public List<FlowsheetEdge> EdgeOrder { get; } = new();
    public List<PortAddress> ProductOrder { get; } = new();
    public HashSet<string> Fresh { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// CopyFrom assigns fresh sets to these two instead of clearing them, so a set read from this
    /// state before a copy keeps its old contents.
    /// </summary>
    public HashSet<FlowsheetEdge> TornStreams { get; set; } = new();
    public HashSet<string> TornLinks { get; set; } = new(StringComparer.Ordinal);

    public double SetShift { get; set; }

    public SweepState Clone()
    {
        var clone = new SweepState();
        clone.CopyFrom(this);
        return clone;
    }

    public void CopyFrom(SweepState other)
    {
        Replace(Material, other.Material);
        Replace(Energy, other.Energy);
        Replace(MaterialProducts, other.MaterialProducts);
        Replace(EnergyProducts, other.EnergyProducts);
        // Replace clears first, so units absent from the source do not survive the copy.
        Replace(Units, other.Units);
        UnitOrder.Clear();
        UnitOrder.AddRange(other.UnitOrder);
        EdgeOrder.Clear();
        EdgeOrder.AddRange(other.EdgeOrder);
        ProductOrder.Clear();
        ProductOrder.AddRange(other.ProductOrder);
        // Fresh is refilled in place, so its ordinal comparer stays with this instance.
        Fresh.Clear();
        foreach (var name in other.Fresh)
        {
            Fresh.Add(name);
        }
        TornStreams = new HashSet<FlowsheetEdge>(other.TornStreams);
        TornLinks = new HashSet<string>(other.TornLinks, StringComparer.Ordinal);
        SetShift = other.SetShift;
    }

    /// <summary>
    /// Fills the target in place, so the target keeps its own instance and comparer. Values are
    /// assigned as they are, so any reference values are shared with the source.
    /// </summary>
    private static void Replace<TKey, TValue>(
        Dictionary<TKey, TValue> target, Dictionary<TKey, TValue> source)
        where TKey : notnull
    {
        target.Clear();
        foreach (var (key, value) in source)
        {
            target[key] = value;
        }
    }
}
