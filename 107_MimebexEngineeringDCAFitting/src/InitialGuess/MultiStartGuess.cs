namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

using Abstractions;

/// <summary>
/// Initial guess strategy that generates random starting points within the parameter bounds.
/// </summary>
/// <remarks>
/// <para>
/// Each instance produces deterministic random values based on an optional seed plus
/// the index. This allows reproducible multi-start optimization.
/// </para>
/// </remarks>
public sealed class MultiStartGuess : IInitialGuessStrategy
{
    private readonly Random _random;
    private readonly int _currentIndex;
    private readonly int _totalStarts;

    /// <summary>
    /// Initializes a new instance of the <see cref="MultiStartGuess"/> class.
    /// </summary>
    /// <param name="totalStarts">Total number of starting points.</param>
    /// <param name="currentIndex">Index of this particular start (0-based).</param>
    /// <param name="seed">Random seed base. If null, a random seed is used.</param>
    public MultiStartGuess(int totalStarts, int currentIndex, int? seed = null)
    {
        if (totalStarts < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(totalStarts), "Must have at least 1 start.");
        }

        if (currentIndex < 0 || currentIndex >= totalStarts)
        {
            throw new ArgumentOutOfRangeException(nameof(currentIndex), "Index must be in range [0, totalStarts).");
        }

        _totalStarts = totalStarts;
        _currentIndex = currentIndex;
        // Adding the index gives each start its own stream that repeats across runs. Without a
        // seed, the starts cannot be reproduced.
        _random = seed.HasValue ? new Random(seed.Value + currentIndex) : new Random();
    }

    /// <summary>
    /// Computes initial guess using a random point within the parameter bounds.
    /// </summary>
    public double[] ComputeInitialGuess(IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper)
    {
        var guess = new double[lower.Length];

        for (int i = 0; i < lower.Length; i++)
        {
            // Divide search space into segments and pick point based on index
            double segmentWidth = (upper[i] - lower[i]) / _totalStarts;
            // The offset is rotated by the parameter index, so one start does not take the same
            // segment for every parameter. For example, with 4 starts, index 1 uses segments 1, 2
            // and 3 for parameters 0, 1 and 2.
            int segmentOffset = (_currentIndex + i) % _totalStarts;  // Rotate for variety

            double segmentLower = lower[i] + segmentOffset * segmentWidth;
            // For example, with bounds 0 to 1, 4 starts and offset 2, the guess lies in [0.5,
            // 0.75).
            guess[i] = segmentLower + _random.NextDouble() * segmentWidth;

            // Ensure within bounds
            guess[i] = Math.Min(Math.Max(guess[i], lower[i]), upper[i]);
        }

        return guess;
    }

    /// <summary>
    /// Creates multiple initial guess strategies for multi-start optimization.
    /// </summary>
    public static MultiStartGuess[] CreateMultiple(int count, int? seed = null)
    {
        // A count of zero returns an empty array, because no constructor runs. A negative count
        // fails at the array allocation.
        var result = new MultiStartGuess[count];
        for (int i = 0; i < count; i++)
        {
            result[i] = new MultiStartGuess(count, i, seed);
        }
        return result;
    }
}
