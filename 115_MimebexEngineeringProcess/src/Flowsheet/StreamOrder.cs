namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>The stream values two feeds are ordered by, so the order never depends on insertion.</summary>
/// <remarks>
/// Two streams may share a name, so the name alone cannot put simultaneous feeds in an
/// order, and whatever order two shuffled lists put them in decides which one a flash
/// sees first.
/// </remarks>
internal static class StreamOrder
{
    // Temperature, pressure and enthalpy first, then the composition beneath them.
    internal static int CompareMaterial(MaterialStream left, MaterialStream right)
    {
        // double.CompareTo orders NaN before every number and equal to NaN, so the comparison
        // stays consistent for Sort.
        var result = left.Temperature.CompareTo(right.Temperature);
        if (result != 0) return result;
        result = left.Pressure.CompareTo(right.Pressure);
        if (result != 0) return result;
        result = left.Enthalpy.CompareTo(right.Enthalpy);
        if (result != 0) return result;
        // Composition is a list, so the first place two feeds disagree decides: the
        // shorter list first when it is a prefix of the other.
        var shared = Math.Min(left.MolarFlows.Count, right.MolarFlows.Count);
        for (var i = 0; i < shared; i++)
        {
            result = left.MolarFlows[i].CompareTo(right.MolarFlows[i]);
            if (result != 0) return result;
        }
        // Reaching this means the shared part is identical, so longer-is-larger is all
        // ties left to break.
        return left.MolarFlows.Count.CompareTo(right.MolarFlows.Count);
    }

    /// <summary>A feed as ordered by <see cref="CompareFeed"/>: names first, then the stream's values.</summary>
    internal readonly record struct OrderedFeed(
        string Unit, string Port, string Name, MaterialStream Stream);

    /// <summary>
    /// Names decide first, so stream values only break a full tie on unit, port and name.
    /// </summary>
    internal static int CompareFeed(OrderedFeed left, OrderedFeed right)
    {
        var result = string.CompareOrdinal(left.Unit, right.Unit);
        if (result != 0) return result;
        result = string.CompareOrdinal(left.Port, right.Port);
        if (result != 0) return result;
        result = string.CompareOrdinal(left.Name, right.Name);
        if (result != 0) return result;
        return CompareMaterial(left.Stream, right.Stream);
    }

    /// <summary>Relative difference, with zero declared equal to zero.</summary>
    internal static double Relative(double left, double right)
    {
        // Example: Relative(100, 98) is 2 / 100 = 0.02, and Relative(-1, 1) is 2 / 1 = 2. Two
        // zeros return 0 rather than NaN from 0 / 0.
        var scale = Math.Max(Math.Abs(left), Math.Abs(right));
        return scale == 0 ? 0 : Math.Abs(left - right) / scale;
    }
}
