namespace Mimebex.Engineering.Process;

/// <summary>
/// Whether a port carries fluid or an energy stream. The only structural difference
/// between the two ports a unit has: one carries a <see cref="MaterialStream"/>,
/// the other an <see cref="EnergyStream"/>.
/// </summary>
public enum PortKind
    {
    /// <summary>
    /// The sweep treats every kind other than Material as energy.
    /// </summary>
    Material = 0,

    Energy = 1,
    }
