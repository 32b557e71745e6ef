namespace Mimebex.Engineering.Process;

/// <summary>
/// Checks a set of connections against a unit's declared ports.
///
/// Every unit operation validates its inputs this way, so a missing feed, a feed on
/// a port that does not exist, a feed of the wrong kind on a stream port, or too few
/// or too many streams on one port each fail with the unit and the port named —
/// before any calculation is attempted.
/// </summary>
public static class UnitPorts
{
    /// <summary>
    /// Checks a set of connections against a unit's declared ports.
    ///
    /// Every unit operation validates its inputs this way, so a missing feed, a feed
    /// on a port that does not exist, a feed of the wrong kind on a stream port, or
    /// too few or too many streams on one port each fail with the unit and the port
    /// named — before any calculation is attempted.
    /// </summary>
    public static void Require(
        string unitName,
        IReadOnlyList<Port> declared,
        IReadOnlyList<PortFeed<MaterialStream>> material,
        IReadOnlyList<PortFeed<EnergyStream>> energy)
    {
        if (string.IsNullOrWhiteSpace(unitName))
        {
            throw new ArgumentException("A unit needs a name.", nameof(unitName));
        }

        ArgumentNullException.ThrowIfNull(declared);
        ArgumentNullException.ThrowIfNull(material);
        ArgumentNullException.ThrowIfNull(energy);

        // The comparison is ordinal, so names that differ only in case are different ports.
        var byName = new Dictionary<string, Port>(declared.Count, StringComparer.Ordinal);

        foreach (var port in declared)
        {
            // A repeated name is rejected even when both declarations agree on kind and count.
            if (!byName.TryAdd(port.Name, port))
            {
                throw new UnitOperationException(
                    unitName, port.Name, $"{unitName} declares port '{port.Name}' more than once.");
            }
        }

        // One set serves both lists, so a name given once as material and once as energy fails as
        // a repeat.
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // Material feeds are checked before energy feeds. The first failure found is the one
        // thrown.
        CheckFeeds(
            unitName, byName, seen, material, PortKind.Material,
            feed => feed.Port, feed => feed.Streams.Count);

        CheckFeeds(
            unitName, byName, seen, energy, PortKind.Energy,
            feed => feed.Port, feed => feed.Streams.Count);

        // A port no feed names is checked against a count of zero. This fails required ports and
        // passes optional ones.
        foreach (var port in declared)
        {
            if (!seen.Contains(port.Name))
            {
                EnsureCount(unitName, port, 0);
            }
        }
    }

    private static void CheckFeeds<T>(
        string unitName,
        Dictionary<string, Port> byName,
        HashSet<string> seen,
        IReadOnlyList<T> feeds,
        PortKind kind,
        Func<T, string> portName,
        Func<T, int> count)
    {
        foreach (var feed in feeds)
        {
            var name = portName(feed);

            // The repeat test runs before the lookup, so a repeated unknown name is reported as a
            // repeat.
            if (!seen.Add(name))
            {
                throw new UnitOperationException(
                    unitName, name, $"{unitName} was given port '{name}' more than once.");
            }

            // An unknown name and a port of the other kind give the same message.
            if (!byName.TryGetValue(name, out var port) || port.Kind != kind)
            {
                throw new UnitOperationException(
                    unitName, name,
                    $"'{name}' is not a {kind.ToString().ToLowerInvariant()} port of {unitName}.");
            }

            EnsureCount(unitName, port, count(feed));
        }
    }

    private static void EnsureCount(string unitName, Port port, int count)
    {
        // AtLeast(1) fed with 0 streams fails, and so does Optional(2) fed with 3. The latter
        // reads "accepts 0..2 streams and was given 3".
        if (count < port.Count.Minimum || (port.Count.Maximum is { } maximum && count > maximum))
        {
            // A missing maximum prints as "unbounded".
            var bound = port.Count.Maximum?.ToString() ?? "unbounded";

            throw new UnitOperationException(
                unitName,
                port.Name,
                $"{unitName} port '{port.Name}' accepts {port.Count.Minimum}..{bound} streams and was given {count}.");
        }
    }
}
