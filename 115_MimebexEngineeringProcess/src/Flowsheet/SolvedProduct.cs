namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// An outside-world product: an outlet that had no internal destination and therefore
/// belongs to the flowsheet result rather than to a replay feed.
/// </summary>
public sealed class SolvedProduct
{
    /// <summary>
    /// Both values are stored as given. Callers pass only the stream matching the outlet's kind,
    /// leaving the other null.
    /// </summary>
    internal SolvedProduct(PortAddress port, MaterialStream? material, EnergyStream? energy)
    {
        this.Port = port;
        this.Material = material;
        this.Energy = energy;
    }

    /// <summary>Gets the unit outlet that left the recycle graph entirely.</summary>
    public PortAddress Port { get; }

    /// <summary>Gets the material product; null for an energy outlet product.</summary>
    public MaterialStream? Material { get; }

    /// <summary>Gets the energy product; null for a material outlet product.</summary>
    public EnergyStream? Energy { get; }
}
