using System;
using System.Collections.Generic;

namespace Mimebex.Engineering.Process;

/// <summary>
/// The streams offered to a unit, grouped by port, in material and in energy.
/// </summary>
/// <remarks>
/// A unit reads each of its ports through <see cref="FeedMixer.Mix"/>, which resolves the
/// single stream a port describes.
/// </remarks>
public sealed record UnitInputs
{
    /// <summary>
    /// Creates the streams offered to a unit.
    /// </summary>
    /// <param name="material">The material streams offered, grouped by port.</param>
    /// <param name="energy">The energy streams offered, grouped by port.</param>
    /// <exception cref="ArgumentException">An entry is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="material"/> or <paramref name="energy"/> is <see langword="null"/>.
    /// </exception>
    /// <remarks>
    /// Each list is copied, so a later change to the caller's lists does not reach the inputs.
    /// </remarks>
    public UnitInputs(
        IReadOnlyList<PortFeed<MaterialStream>> material,
        IReadOnlyList<PortFeed<EnergyStream>> energy)
    {
        // Both lists are null-checked before either is copied, so a null energy list fails without
        // any copying work done.
        ArgumentNullException.ThrowIfNull(material);
        ArgumentNullException.ThrowIfNull(energy);

        Material = Validate(material);
        Energy = Validate(energy);
    }

    /// <summary>
    /// Gets the material streams offered, grouped by port.
    /// </summary>
    public IReadOnlyList<PortFeed<MaterialStream>> Material { get; }

    /// <summary>
    /// Gets the energy streams offered, grouped by port.
    /// </summary>
    public IReadOnlyList<PortFeed<EnergyStream>> Energy { get; }

    /// <summary>
    /// Convenience for a unit fed through a single material port.
    /// </summary>
    /// <param name="port">The port's name.</param>
    /// <param name="stream">The material stream offered at the port.</param>
    /// <returns>The inputs holding the one stream, with no energy ports.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
    public static UnitInputs Single(string port, MaterialStream stream)
    {
        // Only the stream is checked here. The port name is validated by the PortFeed constructor.
        ArgumentNullException.ThrowIfNull(stream);

        return new UnitInputs(
            new[] { new PortFeed<MaterialStream>(port, new[] { stream }) },
            Array.Empty<PortFeed<EnergyStream>>());
    }

    /// <summary>
    /// Only null feeds are rejected. Duplicate port names pass through unchanged.
    /// </summary>
    private static IReadOnlyList<PortFeed<T>> Validate<T>(IReadOnlyList<PortFeed<T>> feeds)
        where T : class
    {
        var frozen = new PortFeed<T>[feeds.Count];

        for (var i = 0; i < frozen.Length; ++i)
        {
            frozen[i] = feeds[i]
                ?? throw new ArgumentException("A port feed is null.", nameof(feeds));
        }

        // The copy is wrapped read-only, so neither the caller nor a consumer can change the
        // inputs after construction.
        return Array.AsReadOnly(frozen);
    }
}
