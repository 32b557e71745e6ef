using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Weights;

/// <summary>
/// Weight strategy that emphasizes late-time data.
/// </summary>
public sealed class LateTimeEmphasis(double growthRate = 2.0) : IWeightStrategy
{
    /// <summary>
    /// Rate of weight growth over time.
    /// </summary>
    public double GrowthRate { get; } = growthRate < 0
            ? throw new ArgumentOutOfRangeException(nameof(growthRate), "Growth rate must be non-negative.")
            : growthRate;

    /// <summary>
    /// Computes late-time emphasis weights.
    /// </summary>
    /// <param name="time">Time values.</param>
    /// <param name="rate">Rate values.</param>
    /// <param name="predicted">Predicted rates (not used).</param>
    /// <returns>Weights with exponential growth over time.</returns>
    public double[] ComputeWeights(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? predicted = null)
    {
        if (time.Count == 0)
        {
            return Array.Empty<double>();
        }

        var weights = new double[time.Count];
        var minTime = time.Min();
        var maxTime = time.Max();
        var timeRange = maxTime - minTime;

        // When all times are equal, every weight is 1.0, which avoids dividing by a zero range.
        if (timeRange <= 0)
        {
            Array.Fill(weights, 1.0);
            return weights;
        }

        for (int i = 0; i < time.Count; i++)
        {
            var normalizedTime = (time[i] - minTime) / timeRange;
            // At the default rate of 2, raw weights run from 1 to e² ≈ 7.39. After normalization
            // the earliest point gets about 0.135 and the latest gets 1.
            weights[i] = Math.Exp(GrowthRate * normalizedTime);
        }

        // Normalize so max weight is 1.0
        var maxWeight = weights.Max();
        for (int i = 0; i < weights.Length; i++)
        {
            weights[i] /= maxWeight;
        }

        return weights;
    }
}
