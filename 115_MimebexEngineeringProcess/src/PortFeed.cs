using System;
using System.Collections.Generic;

namespace Mimebex.Engineering.Process;

/// <summary>
/// The streams arriving at, or leaving from, one port of a unit.
/// </summary>
/// <typeparam name="T">The kind of stream the port carries.</typeparam>
public sealed record PortFeed<T>
    where T : class
{
    /// <summary>
    /// Creates a port feed.
    /// </summary>
    /// <param name="port">The port's name, unique within a unit and its direction.</param>
    /// <param name="streams">The streams at the port, in the order the caller supplied.</param>
    /// <exception cref="ArgumentException">
    /// <paramref name="port"/> is <see langword="null"/>, empty, or white space, or
    /// <paramref name="streams"/> contains a <see langword="null"/> entry.
    /// </exception>
    /// <exception cref="ArgumentNullException"><paramref name="streams"/> is <see langword="null"/>.</exception>
    /// <remarks>
    /// The collection is copied, so a later change to the caller's list does not reach the
    /// feed, and its order is kept.
    /// </remarks>
    public PortFeed(string port, IReadOnlyList<T> streams)
    {
        // The port name is checked before streams, so a blank name is the error reported even when
        // streams is also null.
        if (string.IsNullOrWhiteSpace(port))
        {
            throw new ArgumentException("A port feed needs a port name.", nameof(port));
        }

        ArgumentNullException.ThrowIfNull(streams);

        // Copying into a fresh array keeps the caller's order and checks for nulls in the same
        // pass. The wrapped array is never exposed, so Streams cannot change later.
        var entries = new T[streams.Count];
        for (var i = 0; i < entries.Length; ++i)
        {
            entries[i] = streams[i]
                ?? throw new ArgumentException(
                    $"Port '{port}' was given a null stream.",
                    nameof(streams));
        }

        Port = port;
        Streams = Array.AsReadOnly(entries);
    }

    /// <summary>
    /// Gets the port's name, unique within a unit and its direction.
    /// </summary>
    public string Port { get; }

    /// <summary>
    /// Gets the streams at the port, in the order the caller supplied -- never sorted.
    /// </summary>
    public IReadOnlyList<T> Streams { get; }
}
