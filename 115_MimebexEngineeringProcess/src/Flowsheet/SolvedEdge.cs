namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// The current Flowsheet-owned stream encoding for one topology edge. The owning unit or feed
/// is authoritative, including any zero-duty energy value it declared.
/// </summary>
public sealed class SolvedEdge
{
    /// <summary>
    /// Both streams are stored as given. Callers pass only the one matching the edge's port kind,
    /// including a zero-duty energy value.
    /// </summary>
    internal SolvedEdge(
        FlowsheetEdge edge, MaterialStream? material, EnergyStream? energy)
    {
        this.Edge = edge;
        this.Material = material;
        this.Energy = energy;
    }

    /// <summary>Gets the flowsheet edge this stream occupies.</summary>
    public FlowsheetEdge Edge { get; }

    /// <summary>Gets the material stream; null for every energy edge.</summary>
    public MaterialStream? Material { get; }

    /// <summary>Gets the energy stream; null for every material edge.</summary>
    public EnergyStream? Energy { get; }
}
