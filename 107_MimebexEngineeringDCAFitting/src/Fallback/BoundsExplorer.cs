using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Fallback;

/// <summary>
/// Fallback strategy that systematically explores different points in the bounds space.
/// Each retry uses a different strategy to avoid getting stuck at the same boundary.
/// </summary>
public sealed class BoundsExplorer : IFallbackStrategy
{
    /// <summary>
    /// Gets the maximum number of attempts (including initial).
    /// </summary>
    public int MaxAttempts { get; }

    /// <summary>
    /// Creates a new bounds explorer fallback strategy.
    /// </summary>
    /// <param name="maxAttempts">Maximum number of attempts (including initial). Must be at least 1.</param>
    public BoundsExplorer(int maxAttempts = 4)
    {
        // At least one attempt is needed; with exactly 1, ShouldRetry is never true.
        if (maxAttempts < 1)
            throw new ArgumentOutOfRangeException(nameof(maxAttempts), "Must allow at least 1 attempt.");

        MaxAttempts = maxAttempts;
    }

    /// <summary>
    /// Determines if another retry attempt should be made.
    /// </summary>
    public bool ShouldRetry(int attemptNumber, string rejectionReason)
    {
        // The reason text is ignored; only the attempt count decides.
        return attemptNumber < MaxAttempts;
    }

    /// <summary>
    /// Gets an alternative initial guess based on the current bounds.
    /// </summary>
    /// <remarks>
    /// Uses systematic boundary exploration, cycling on attemptNumber modulo 4:
    /// - 1: 25% or 75% of the range, on the opposite side of the midpoint from the previous result
    /// - 2: 10% of the range above the lower bounds
    /// - 3: 90% of the range above the lower bounds
    /// - 0: Middle of bounds
    /// </remarks>
    public double[] GetAlternativeGuess(
        double[] previousGuess,
        double[] previousResult,
        double[] lower,
        double[] upper,
        int attemptNumber)
    {
        // The length is taken from lower, so previousResult and upper must have at least as many
        // entries.
        var alternative = new double[lower.Length];
        int numParams = lower.Length;

        // Strategies cycle modulo 4: attempt 4 takes the middle and attempt 5 repeats case 1. A
        // negative attempt number gives a negative remainder and lands in the middle case.
        switch (attemptNumber % 4)
        {
            case 1:
                for (int j = 0; j < numParams; j++)
                {
                    double bound = (lower[j] + upper[j]) / 2.0;
                    // The guess jumps to the quarter on the other side of the midpoint. With
                    // bounds 0 to 4 and a previous value of 3, the guess is 1; a value at or below
                    // 2 gives 3.
                    if (previousResult[j] > bound)
                    {
                        alternative[j] = lower[j] + 0.25 * (upper[j] - lower[j]);
                    }
                    else
                    {
                        alternative[j] = lower[j] + 0.75 * (upper[j] - lower[j]);
                    }
                }
                break;

            case 2:
                for (int j = 0; j < numParams; j++)
                {
                    alternative[j] = lower[j] + 0.1 * (upper[j] - lower[j]);
                }
                break;

            case 3:
                for (int j = 0; j < numParams; j++)
                {
                    alternative[j] = lower[j] + 0.9 * (upper[j] - lower[j]);
                }
                break;

            default:
                for (int j = 0; j < numParams; j++)
                {
                    alternative[j] = (lower[j] + upper[j]) / 2.0;
                }
                break;
        }

        return alternative;
    }
}
