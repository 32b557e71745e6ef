using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.AnomalyDetection;

/// <summary>
/// Combines multiple anomaly detectors using a configurable strategy.
/// </summary>
/// <remarks>
/// <para>
/// This is useful for ensemble detection where multiple detectors provide
/// complementary perspectives on anomalies.
/// </para>
/// <para>
/// <strong>Combination strategies:</strong>
/// <list type="bullet">
/// <item><see cref="CombineStrategy.Max"/>: Takes maximum score (most sensitive)</item>
/// <item><see cref="CombineStrategy.Average"/>: Uses weighted average</item>
/// <item><see cref="CombineStrategy.Majority"/>: Requires majority agreement</item>
/// </list>
/// </para>
/// </remarks>
public sealed class CompositeAnomalyDetector : IAnomalyDetector
{
    /// <summary>
    /// Weights affect only the Average strategy; Max and Majority ignore them.
    /// </summary>
    private readonly List<(IAnomalyDetector detector, double weight)> _detectors = [];

    /// <summary>
    /// Creates a new composite detector.
    /// </summary>
    /// <param name="detectors">The detectors to combine. All have equal weight 1.0.</param>
    public CompositeAnomalyDetector(params IAnomalyDetector[] detectors)
    {
        foreach (var detector in detectors)
        {
            _detectors.Add((detector, 1.0));
        }
    }

    /// <summary>
    /// Gets or sets the combination strategy.
    /// </summary>
    public CombineStrategy Strategy { get; set; } = CombineStrategy.Max;

    /// <summary>
    /// Strategy for combining multiple detector outputs.
    /// </summary>
    public enum CombineStrategy
    {
        /// <summary>Take maximum score across detectors (most sensitive).</summary>
        Max,

        /// <summary>Weighted average of scores.</summary>
        Average,

        /// <summary>Majority vote (requires agreement from more than half of detectors).</summary>
        Majority
    }

    /// <summary>
    /// Adds a detector to the ensemble.
    /// </summary>
    /// <param name="detector">The detector to add.</param>
    /// <param name="weight">Weight in the combination (0.0-1.0). Higher weight = more influence.</param>
    public CompositeAnomalyDetector Add(IAnomalyDetector detector, double weight = 1.0)
    {
        // This adds to the same instance and returns it for chaining. Weights are not
        // range-checked.
        _detectors.Add((detector, weight));
        return this;
    }

    /// <inheritdoc/>
    public double[] DetectAnomalies(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate)
    {
        if (_detectors.Count == 0)
        {
            // With no detectors every score is 0, so no point reaches the default 0.5 threshold.
            return new double[rate.Count];
        }

        // Each detector runs once, and ToList keeps its scores so they are not recomputed per
        // point. Every score array must have at least rate.Count entries.
        var allScores = _detectors
            .Select(d => (scores: d.detector.DetectAnomalies(time, rate), weight: d.weight))
            .ToList();

        // Combine scores for each point
        var combinedScores = new double[rate.Count];
        for (int i = 0; i < rate.Count; i++)
        {
            combinedScores[i] = Strategy switch
            {
                CombineStrategy.Max => allScores.Max(s => s.scores[i]),
                CombineStrategy.Average => CombineAverage(allScores, i),
                CombineStrategy.Majority => CombineMajority(allScores, i),
                _ => allScores.Max(s => s.scores[i])
            };
        }

        return combinedScores;
    }

    private double CombineAverage(List<(double[] scores, double weight)> allScores, int index)
    {
        var totalWeight = allScores.Sum(s => s.weight);
        // A total weight near zero yields 0 rather than dividing by it.
        if (totalWeight < 1e-10) return 0.0;

        // The weighted sum is divided by the total weight. Weights 1 and 3 with scores 0.2 and 0.6
        // give (0.2 + 1.8) / 4 = 0.5.
        var weightedSum = allScores.Sum(s => s.scores[index] * s.weight);
        return weightedSum / totalWeight;
    }

    private double CombineMajority(List<(double[] scores, double weight)> allScores, int index)
    {
        // A detector votes when its score is at least 0.5, and more than half must vote. That
        // means 2 of 3 or 2 of 2; a 1-of-2 tie gives 0. The result is always 0 or 1.
        var anomalyCount = allScores.Count(s => s.scores[index] >= 0.5);
        var majorityThreshold = allScores.Count / 2.0;

        return anomalyCount > majorityThreshold ? 1.0 : 0.0;
    }

    /// <inheritdoc/>
    public int[] GetAnomalyIndices(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double threshold = 0.5)
    {
        // The threshold is inclusive, so a score equal to it is reported.
        return DetectAnomalies(time, rate)
            .Select((score, index) => (score, index))
            .Where(x => x.score >= threshold)
            .Select(x => x.index)
            .ToArray();
    }

    /// <summary>
    /// Creates a production-ready composite detector with common configuration.
    /// </summary>
    public static CompositeAnomalyDetector CreateProductionDataDetector()
    {
        // With Max, a point is flagged if any one of the three detectors scores it at or above the
        // threshold.
        return new CompositeAnomalyDetector(
            // Physical bounds - most common anomalies in production data
            new PhysicalBoundsDetector(minRate: 0.0),

            // Z-score for outliers
            new ZScoreDetector(windowSize: 10, nSigma: 3.0),

            // Rate of change for sudden spikes
            new RateOfChangeDetector(maxRelativeChange: 0.5)
        )
        {
            Strategy = CombineStrategy.Max
        };
    }
}
