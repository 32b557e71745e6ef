using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Weights;

/// <summary>
/// Combines multiple weight strategies.
/// </summary>
public sealed class CompositeWeights(params IWeightStrategy[] strategies) : IWeightStrategy
{
    /// <summary>
    /// Rejects both a null and an empty strategy list.
    /// </summary>
    private readonly IWeightStrategy[] _strategies = strategies is { Length: > 0 }
        ? strategies
        : throw new ArgumentException("At least one strategy is required.", nameof(strategies));

    /// <summary>
    /// Whether any combined strategy needs the predictions a fit makes.
    /// </summary>
    public bool RequiresPredictions => _strategies.Any(s => s.RequiresPredictions);

    /// <summary>
    /// Computes combined weights.
    /// </summary>
    /// <param name="time">Time values.</param>
    /// <param name="rate">Rate values.</param>
    /// <param name="predicted">Predictions passed to strategies that need them.</param>
    /// <returns>Element-wise product of all strategy outputs.</returns>
    public double[] ComputeWeights(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? predicted = null)
    {
        if (time.Count == 0)
        {
            return Array.Empty<double>();
        }

        // Initialize with ones
        var combined = new double[time.Count];
        // The product starts from 1.0, so a single strategy passes through unchanged before
        // normalization.
        Array.Fill(combined, 1.0);

        // Multiply all strategies
        foreach (var strategy in _strategies)
        {
            var weights = strategy.ComputeWeights(time, rate, predicted);
            for (int i = 0; i < combined.Length; i++)
            {
                // Each strategy must return at least time.Count weights. For example, weights 0.5
                // and 0.4 multiply to 0.2.
                combined[i] *= weights[i];
            }
        }

        // Normalize so max weight is 1.0
        var maxWeight = combined.Max();
        // When every product is zero, or none is positive, the weights are left unscaled to avoid
        // dividing by zero.
        if (maxWeight > 0)
        {
            for (int i = 0; i < combined.Length; i++)
            {
                combined[i] /= maxWeight;
            }
        }

        return combined;
    }
}
