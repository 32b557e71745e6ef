using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Fallback;

/// <summary>
/// No-op fallback strategy that never retries.
/// </summary>
public sealed class NoFallback : IFallbackStrategy
{
    /// <summary>
    /// The private constructor leaves Instance as the only object.
    /// </summary>
    private NoFallback() { }

    /// <summary>
    /// Gets the singleton instance of <see cref="NoFallback"/>.
    /// </summary>
    public static readonly NoFallback Instance = new();

    /// <summary>
    /// Determines if another retry attempt should be made.
    /// </summary>
    /// <returns>Always returns false.</returns>
    public bool ShouldRetry(int attemptNumber, string rejectionReason) => false;

    /// <summary>
    /// Returns the previous guess unchanged since we never retry.
    /// </summary>
    public double[] GetAlternativeGuess(
        double[] previousGuess,
        double[] previousResult,
        double[] lower,
        double[] upper,
        int attemptNumber)
    {
        // The caller's own array is returned, not a copy.
        return previousGuess;
    }
}
