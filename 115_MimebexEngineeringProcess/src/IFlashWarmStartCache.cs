namespace Mimebex.Engineering.Process;

using Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Supplies and records flash warm starts, one per port.
/// </summary>
public interface IFlashWarmStartCache
    {
    /// <summary>
    /// Keyed by port name. During a sweep, reads and writes go to separate caches.
    /// </summary>
    bool TryGet(string port, out FlashGuess guess);

    void Set(string port, FlashGuess guess);
    }
