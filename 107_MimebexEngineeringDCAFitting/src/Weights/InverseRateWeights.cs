using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Weights;

/// <summary>
/// Weight strategy that applies inverse rate proportional weighting.
/// Weights are inversely proportional to rate magnitude, emphasizing
/// low-rate (late-time) data points in the fit.
/// </summary>
public sealed class InverseRateWeights(double epsilon = 1e-9) : IWeightStrategy
{
    /// <summary>
    /// Small constant added to rate magnitude to avoid division by zero.
    /// </summary>
    public double Epsilon { get; } = epsilon <= 0
            ? throw new ArgumentOutOfRangeException(nameof(epsilon), "Epsilon must be positive.")
            : epsilon;

    /// <summary>
    /// Calculates a weight of the form 1/(|rate| + ε), inversely proportional to the
    /// magnitude of each rate value.
    /// </summary>
    /// <param name="time">Time values (not used).</param>
    /// <param name="rate">Rate values.</param>
    /// <param name="predicted">Predicted rates (not used).</param>
    /// <returns>Weights from the formula, scaled so the maximum is exactly 1.0.</returns>
    public double[] ComputeWeights(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? predicted = null)
    {
        // Because Epsilon is positive, every weight is finite and positive.
        if (rate.Count == 0)
        {
            return Array.Empty<double>();
        }

        // Compute inverse rate weights: 1 / (|rate| + epsilon)
        // Lower rates get higher weights
        var weights = new double[rate.Count];

        for (int i = 0; i < rate.Count; i++)
        {
            // Use absolute rate to handle any sign conventions
            weights[i] = 1.0 / (Math.Abs(rate[i]) + Epsilon);
        }

        // Normalize weights so max weight is 1.0 (for stable optimization)
        var maxWeight = weights.Max();

        for (int i = 0; i < weights.Length; i++)
        {
            // The smallest absolute rate always ends with weight 1.0.
            weights[i] /= maxWeight;
        }

        return weights;
    }
}
