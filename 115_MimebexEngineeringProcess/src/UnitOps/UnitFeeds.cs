namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// How a unit reads its inlets: the streams it was handed, checked against the
/// ports it declares, and a stream's fractions and flows as plain doubles.
/// </summary>
internal static class UnitFeeds
{
    // Everything a unit requires before it reads: its arguments present and
    // its ports as declared.
    internal static void Require(string unit, IReadOnlyList<Port> declared,
        UnitInputs inputs, UnitContext context)
    {
        // Null arguments are caught here, before UnitPorts.Require reads inputs.Material.
        ArgumentNullException.ThrowIfNull(inputs);
        ArgumentNullException.ThrowIfNull(context);
        UnitPorts.Require(unit, declared, inputs.Material, inputs.Energy);
    }

    // The one material inlet of a single-inlet unit.
    internal static MaterialStream Single(string unit, IReadOnlyList<Port> declared,
        UnitInputs inputs, UnitContext context, string port)
    {
        Require(unit, declared, inputs, context);
        // Only the first stream the port delivered is used, and only after Require has checked the
        // inputs against the declared ports.
        return Material(inputs, port)[0];
    }

    // The material a port delivered, or none. Ports are keyed by name, never by
    // position, so the order a caller wrote them in never matters.
    internal static IReadOnlyList<MaterialStream> Material(UnitInputs inputs, string port)
    {
        foreach (var feed in inputs.Material)
        {
            // The first entry for a port wins; later entries under the same name are ignored.
            if (string.Equals(feed.Port, port, StringComparison.Ordinal))
            {
                return feed.Streams;
            }
        }

        // A port that is not listed yields an empty list, never null.
        return Array.Empty<MaterialStream>();
    }

    // The energy stream a port carries, or none.
    internal static IReadOnlyList<EnergyStream> Energy(UnitInputs inputs, string port)
    {
        foreach (var feed in inputs.Energy)
        {
            if (string.Equals(feed.Port, port, StringComparison.Ordinal))
            {
                return feed.Streams;
            }
        }

        return Array.Empty<EnergyStream>();
    }

    // A stream's fractions and flows as plain doubles, for the numeric
    // routines.
    internal static double[] Fractions(MaterialStream stream)
    {
        // Each call returns a fresh array.
        var values = new double[stream.MoleFractions.Count];
        for (var i = 0; i < values.Length; i++)
        {
            values[i] = stream.MoleFractions[i];
        }

        return values;
    }

    internal static double[] Flows(MaterialStream stream)
    {
        var values = new double[stream.MolarFlows.Count];
        for (var i = 0; i < values.Length; i++)
        {
            values[i] = stream.MolarFlows[i];
        }

        return values;
    }
}
