using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Flash;

namespace Mimebex.Engineering.Process;

/// <summary>
/// A warm start cache keyed by port name, so each port keeps its own flash guess.
/// </summary>
/// <remarks>
/// <para>
/// Port names are compared ordinally, so the one-slot-per-port property does not depend on
/// culture data.
/// </para>
/// <para>
/// The cache is not synchronized. A caller must not use one instance from two threads at once.
/// </para>
/// </remarks>
public sealed class PortFlashCache : IFlashWarmStartCache
{
    /// <summary>
    /// With the ordinal comparer, case matters: "Feed" and "feed" get separate slots.
    /// </summary>
    private readonly Dictionary<string, FlashGuess> _byPort = new(StringComparer.Ordinal);

    /// <summary>
    /// Returns the guess stored for a port, if one has been written.
    /// </summary>
    /// <param name="port">The port the guess was stored under.</param>
    /// <param name="guess">The stored guess, or <c>null</c> if nothing has been written to that port.</param>
    /// <returns><c>true</c> when a guess was found for the port; otherwise <c>false</c>.</returns>
    public bool TryGet(string port, out FlashGuess? guess)
    {
        // A blank port name throws even on a read, so it can never look like an ordinary miss.
        ArgumentException.ThrowIfNullOrWhiteSpace(port);

        if (_byPort.TryGetValue(port, out var stored))
        {
            guess = stored;
            return true;
        }

        // On a miss the out value is always null, never a leftover from an earlier call.
        guess = null;
        return false;
    }

    /// <summary>
    /// Overwrites the guess stored for a port, so the next call of that port warm starts from it.
    /// </summary>
    /// <param name="port">The port the guess belongs to.</param>
    /// <param name="guess">The guess to store.</param>
    public void Set(string port, FlashGuess guess)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(port);
        ArgumentNullException.ThrowIfNull(guess);

        // The indexer replaces any existing entry instead of throwing on a duplicate key.
        _byPort[port] = guess;
    }

    /// <summary>
    /// Copies every stored guess into <paramref name="destination"/>, overwriting a port it
    /// already holds and leaving every other port in either cache untouched.
    /// </summary>
    /// <param name="destination">The cache to receive the guesses.</param>
    internal void CopyTo(PortFlashCache destination)
    {
        ArgumentNullException.ThrowIfNull(destination);

        foreach (var (port, guess) in _byPort)
        {
            // This writes straight into the destination's private dictionary. Ports present in
            // both caches take this cache's guess, and ports present only in the destination are
            // kept.
            destination._byPort[port] = guess;
        }
    }
}
