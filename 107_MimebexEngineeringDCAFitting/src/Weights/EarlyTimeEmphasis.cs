using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Weights;

/// <summary>
/// Weight strategy that emphasizes early-time data.
/// </summary>
public sealed class EarlyTimeEmphasis(double decayRate = 2.0) : IWeightStrategy
{
    /// <summary>
    /// Rate of weight decay over time.
    /// </summary>
    public double DecayRate { get; } = decayRate < 0
            ? throw new ArgumentOutOfRangeException(nameof(decayRate), "Decay rate must be non-negative.")
            : decayRate;

    /// <summary>
    /// Computes early-time emphasis weights.
    /// </summary>
    /// <param name="time">Time values.</param>
    /// <param name="rate">Rate values.</param>
    /// <param name="predicted">Predicted rates (not used).</param>
    /// <returns>Weights with exponential decay over time.</returns>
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
            // The earliest point gets 1.0, so no normalization is needed. At the default rate of 2
            // the latest point gets exp(-2) ≈ 0.135, and a rate of 0 gives all ones.
            weights[i] = Math.Exp(-DecayRate * normalizedTime);
        }

        return weights;
    }
}
