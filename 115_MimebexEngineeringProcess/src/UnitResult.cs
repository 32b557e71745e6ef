using System;
using System.Collections.Generic;

namespace Mimebex.Engineering.Process;

/// <summary>
/// What a unit computed: the streams it leaves on, and what it noticed doing it.
/// </summary>
/// <remarks>
/// The constructor copies each list, so a later change to the caller's lists does not
/// perturb a result already handed out.
/// </remarks>
public record UnitResult
{
    /// <summary>
    /// Creates a result.
    /// </summary>
    /// <param name="material">The material the unit leaves on, grouped by port.</param>
    /// <param name="energy">The energy the unit supplies or removes, grouped by port.</param>
    /// <param name="diagnostics">What was noticed. <see langword="null"/> means nothing.</param>
    /// <exception cref="ArgumentException">An entry is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="material"/> or <paramref name="energy"/> is <see langword="null"/>.
    /// </exception>
    public UnitResult(
        IReadOnlyList<PortFeed<MaterialStream>> material,
        IReadOnlyList<PortFeed<EnergyStream>> energy,
        IReadOnlyList<Diagnostic>? diagnostics = null)
    {
        ArgumentNullException.ThrowIfNull(material);
        ArgumentNullException.ThrowIfNull(energy);

        Material = Freeze(material);
        Energy = Freeze(energy);
        // A null list becomes empty, so Diagnostics is never null and an empty list is the only
        // way to say nothing was noticed.
        Diagnostics = Freeze(diagnostics ?? Array.Empty<Diagnostic>());
    }

    /// <summary>
    /// Gets the material the unit leaves on, grouped by port.
    /// </summary>
    public IReadOnlyList<PortFeed<MaterialStream>> Material { get; }

    /// <summary>
    /// Gets the energy the unit supplies or removes, grouped by port.
    /// </summary>
    public IReadOnlyList<PortFeed<EnergyStream>> Energy { get; }

    /// <summary>
    /// Gets what the unit noticed while evaluating. Empty means nothing was noticed.
    /// </summary>
    public IReadOnlyList<Diagnostic> Diagnostics { get; }

    /// <summary>
    /// Reads the one stream a material outlet holds.
    /// </summary>
    /// <param name="port">The port's name.</param>
    /// <returns>The stream on that port.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="port"/> is not a material port this result holds, or it does not hold
    /// exactly one stream.
    /// </exception>
    /// <remarks>
    /// A port holding more than one stream, or none, is rejected rather than read as its first.
    /// </remarks>
    public MaterialStream Outlet(string port) =>
        One(Material, port, "material");

    /// <summary>
    /// Reads the one stream an energy outlet holds.
    /// </summary>
    /// <param name="port">The port's name.</param>
    /// <returns>The stream on that port.</returns>
    /// <exception cref="ArgumentException">
    /// <paramref name="port"/> is not an energy port this result holds, or it does not hold
    /// exactly one stream.
    /// </exception>
    /// <remarks>
    /// The same rejection applies to energy as to material.
    /// </remarks>
    public EnergyStream EnergyOutlet(string port) =>
        One(Energy, port, "energy");

    private static T One<T>(
        IReadOnlyList<PortFeed<T>> feeds,
        string port,
        string kind)
        where T : class
    {
        // A blank name gets its own message here, instead of being reported as a missing outlet.
        if (string.IsNullOrWhiteSpace(port))
        {
            throw new ArgumentException($"An {kind} outlet needs a port name.", nameof(port));
        }

        PortFeed<T>? selected = null;
        foreach (var feed in feeds)
        {
            // The comparison is ordinal and case-sensitive, so "Outlet" and "outlet" are different
            // ports, as in PortFlashCache.
            if (string.Equals(feed.Port, port, StringComparison.Ordinal))
            {
                selected = feed;
                // The first match wins. If two feeds share a name, the later ones are never read.
                break;
            }
        }

        if (selected is null)
        {
            throw new ArgumentException($"No {kind} outlet '{port}'.", nameof(port));
        }

        // A port holding no streams and a port holding several are both rejected, instead of
        // returning null or the first stream.
        if (selected.Streams.Count != 1)
        {
            throw new ArgumentException(
                $"{kind} outlet '{port}' has "
                    + $"{selected.Streams.Count} streams. Outlet reads one stream.",
                nameof(port));
        }

        return selected.Streams[0];
    }

    private static IReadOnlyList<T> Freeze<T>(IReadOnlyList<T> items)
        where T : class
    {
        var frozen = new T[items.Count];
        for (var i = 0; i < frozen.Length; ++i)
        {
            // A null entry is rejected here. The error names the parameter items, not the
            // constructor argument that held it.
            frozen[i] = items[i]
                ?? throw new ArgumentException("A result entry is null.", nameof(items));
        }

        return Array.AsReadOnly(frozen);
    }
}
