namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// A port named by unit and port, e.g. <c>feed.Outlet</c>, resolved against a block's named
/// sub-flowsheets.
/// </summary>
/// <remarks>
/// A port belongs to a unit, and a unit belongs to one <see cref="FlowsheetUnit"/> in a block's map, so
/// two units in different sub-flowsheets can share a name without colliding.
/// </remarks>
public sealed record PortAddress
{
    /// <param name="unit">The unit's name in its sub-flowsheet.</param>
    /// <param name="port">The port's name.</param>
    public PortAddress(string unit, string port)
    {
        // Empty and whitespace-only names are rejected, as well as null.
        if (string.IsNullOrWhiteSpace(unit))
        {
            throw new ArgumentException("A port address needs a unit name.", nameof(unit));
        }

        if (string.IsNullOrWhiteSpace(port))
        {
            throw new ArgumentException("A port address needs a port name.", nameof(port));
        }

        // As a record, two addresses are equal when Unit and Port match by ordinal string
        // equality. Names that differ only in case are different ports.
        Unit = unit;
        Port = port;
    }

    /// <summary>The unit's name in its sub-flowsheet.</summary>
    public string Unit { get; }

    /// <summary>The port's name.</summary>
    public string Port { get; }

    /// <summary>The <c>unit.port</c> form, matching what diagnostics print.</summary>
    public override string ToString() => Unit + "." + Port;
}
