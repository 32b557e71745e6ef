using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Fallback;

/// <summary>
/// Fallback strategy that perturbs the initial guess and retries.
/// Uses random perturbations within the bounds to escape local minima.
/// </summary>
public sealed class PerturbedRetry : IFallbackStrategy
{
    private readonly Random _random;

    /// <summary>
    /// Gets the maximum number of attempts (including initial).
    /// </summary>
    public int MaxAttempts { get; }

    /// <summary>
    /// Gets the magnitude of random perturbation (0.0 - 1.0, relative to bounds range).
    /// </summary>
    public double PerturbationMagnitude { get; }

    /// <summary>
    /// Creates a new perturbed retry fallback strategy.
    /// </summary>
    /// <param name="maxAttempts">Maximum number of attempts (including initial). Must be at least 1.</param>
    /// <param name="perturbationMagnitude">Magnitude of perturbation as fraction of bounds range. Default 0.2.</param>
    /// <param name="seed">Random seed for reproducibility. If null, uses non-deterministic random.</param>
    public PerturbedRetry(int maxAttempts = 3, double perturbationMagnitude = 0.2, int? seed = null)
    {
        if (maxAttempts < 1)
            throw new ArgumentOutOfRangeException(nameof(maxAttempts), "Must allow at least 1 attempt.");

        // Zero and negative magnitudes are rejected, as is anything above 1.
        if (perturbationMagnitude <= 0.0 || perturbationMagnitude > 1.0)
            throw new ArgumentOutOfRangeException(nameof(perturbationMagnitude), "Must be in (0, 1].");

        MaxAttempts = maxAttempts;
        PerturbationMagnitude = perturbationMagnitude;
        // A seed makes the sequence of guesses repeat for the same sequence of calls. One instance
        // reused across fits continues its sequence rather than restarting it.
        _random = seed.HasValue ? new Random(seed.Value) : new Random();
    }

    /// <summary>
    /// Determines if another retry attempt should be made.
    /// </summary>
    public bool ShouldRetry(int attemptNumber, string rejectionReason)
    {
        return attemptNumber < MaxAttempts;
    }

    /// <summary>
    /// Gets an alternative initial guess by perturbing the previous result.
    /// </summary>
    /// <remarks>
    /// Uses <see cref="PerturbationMagnitude"/> * attemptNumber as the scaling factor.
    /// Each attempt uses increasingly large perturbations.
    /// Clamps result to lower/upper bounds.
    /// </remarks>
    public double[] GetAlternativeGuess(
        double[] previousGuess,
        double[] previousResult,
        double[] lower,
        double[] upper,
        int attemptNumber)
    {
        var alternative = new double[previousResult.Length];

        // The spread grows linearly with the attempt. With magnitude 0.3, attempt 1 moves up to
        // ±30% of each range, attempt 2 ±60%, attempt 4 ±120% before clamping.
        double perturbationScale = PerturbationMagnitude * attemptNumber;

        for (int i = 0; i < previousResult.Length; i++)
        {
            // A pinned parameter (lower equal to upper) has zero range and stays at its bound.
            double range = upper[i] - lower[i];
            // Random perturbation in range [-1, 1] scaled by perturbation scale * parameter range
            double perturbation = (2.0 * _random.NextDouble() - 1.0) * perturbationScale * range;
            // The perturbation is applied to the previous result, not the previous guess.
            alternative[i] = previousResult[i] + perturbation;

            // Clamp to bounds
            alternative[i] = Math.Min(Math.Max(alternative[i], lower[i]), upper[i]);
        }

        return alternative;
    }
}
