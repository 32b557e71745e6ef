using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Engineering.DCA.Fitting.AnomalyDetection;

namespace Mimebex.Engineering.DCA.Fitting.Weights;

/// <summary>
/// Weight strategy based on residual analysis from robust statistics.
/// </summary>
/// <remarks>
/// Uses the Median Absolute Deviation (MAD) to estimate residual scale and
/// assigns weights that downweight points with large standardized residuals.
///
/// This strategy requires predicted values and is typically used in an
/// Iteratively Reweighted Least Squares (IRLS) approach:
/// 1. Initial fit with uniform weights
/// 2. Compute weights from residuals
/// 3. Refit with new weights
/// 4. Repeat until convergence
///
/// Without a custom weight function the weights are:
/// w(r) = 1.0                           if |r| &lt;= Threshold
/// w(r) = MinWeight                     if |r| &gt; Threshold
///
/// where r = (yᵢ - ŷᵢ) / σ is the standardized residual, and
/// σ = MAD × 1.4826 is the robust estimate of standard deviation.
/// </remarks>
public sealed class ResidualWeightStrategy : IWeightStrategy
{
    /// <summary>
    /// Threshold for standardized residuals above which downweighting begins.
    /// Default is 2.0 (approximately 95% confidence under normal assumptions).
    /// </summary>
    public double Threshold { get; set; } = 2.0;

    /// <summary>
    /// Gets or sets the minimum weight allowed.
    /// </summary>
    /// <remarks>
    /// Prevents any observation from being completely ignored.
    /// Default is 0.1 (10% minimum weight).
    /// </remarks>
    public double MinWeight { get; set; } = 0.1;

    /// <summary>
    /// Gets or sets an optional custom weight function.
    /// </summary>
    /// <remarks>
    /// If set, this function overrides the default threshold weighting.
    /// </remarks>
    public IResidualWeightFunction? WeightFunction { get; set; }

    /// <summary>
    /// Needs the model's own predictions - its weights follow its residuals.
    /// </summary>
    public bool RequiresPredictions => true;

    /// <summary>
    /// Computes weights based on residuals from predicted values.
    /// </summary>
    /// <param name="time">Time values (not used in this strategy, but required by interface).</param>
    /// <param name="rate">Observed rates.</param>
    /// <param name="predicted">Predicted rates from model; without them all weights are 1.0.</param>
    /// <returns>Weights array with values in [MinWeight, 1.0].</returns>
    public double[] ComputeWeights(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? predicted = null)
    {
        // Without predictions every weight is 1.0, so the first reweighting pass is unweighted.
        if (predicted == null)
        {
            return Enumerable.Repeat(1.0, rate.Count).ToArray();
        }

        // Compute residuals
        var residuals = rate
            .Zip(predicted, (r, p) => r - p)
            .ToArray();

        // Estimate robust standard deviation using MAD
        var mad = MadDetector.ComputeMad(residuals);

        // Zero spread would make every standardized residual infinite or undefined, so all weights
        // stay equal.
        if (mad < 1e-10)
        {
            // No variance in residuals - all weights equal
            return Enumerable.Repeat(1.0, rate.Count).ToArray();
        }

        // Standardized residuals
        var standardizedResiduals = residuals
            .Select(r => r / (mad * 1.4826))
            .ToArray();

        // Assign weights using custom or default function
        return standardizedResiduals
            .Select(r => WeightFunction != null
                ? Math.Max(MinWeight, WeightFunction.ComputeWeight(r, Threshold))
                : Math.Abs(r) > Threshold ? MinWeight : 1.0)
            .ToArray();
    }
}
