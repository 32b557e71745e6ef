using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Weights;

/// <summary>
/// Weight strategy that downweights detected anomalies.
/// </summary>
public sealed class AnomalyDownweightStrategy(IAnomalyDetector detector) : IWeightStrategy
{
    /// <summary>
    /// Minimum weight for anomalous points.
    /// </summary>
    public double MinWeight
    {
        get;
        set;
    } = 0.01;

    /// <summary>
    /// Gets the anomaly detector used by this strategy.
    /// </summary>
    public IAnomalyDetector Detector { get; } = detector ?? throw new ArgumentNullException(nameof(detector));

    /// <summary>
    /// Computes weights by downweighting anomalies.
    /// </summary>
    /// <param name="time">Time values.</param>
    /// <param name="rate">Rate values.</param>
    /// <param name="predicted">Predicted rates (not used).</param>
    /// <returns>Downweighted weights.</returns>
    public double[] ComputeWeights(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? predicted = null)
    {
        var anomalyScores = Detector.DetectAnomalies(time, rate);
        // A score of 0.3 gives weight 0.7. Scores at or above 0.99 are floored at MinWeight, which
        // is 0.01 by default.
        return anomalyScores.Select(score => Math.Max(MinWeight, 1.0 - score)).ToArray();
    }
}
