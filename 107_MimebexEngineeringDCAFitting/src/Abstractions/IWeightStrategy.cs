namespace Mimebex.Engineering.DCA.Fitting.Abstractions;

/// <summary>
/// Strategy for computing weights applied to data points during curve fitting.
///
/// WHY THIS INTERFACE:
/// Different approaches to weighting exist depending on the fitting method and domain knowledge:
/// - Uniform weighting treats all points equally (good baseline)
/// - Time-based weighting prioritizes recent data (common in production)
/// - Ramer-Douglas-Peucker weighting emphasizes structural changes (state transitions)
/// - Normal residual weighting filters anomalies (robust fitting)
///
/// Separating this allows easy experimentation with different weighting schemes
/// and combining them (e.g., time * progress weighting).
/// </summary>
public interface IWeightStrategy
{
  /// <summary>
  /// Compute weights for a set of data points.
  /// Weights should be non-negative and can range across [0, infinity].
  /// Higher weights mean that point influences the fit more.
  /// </summary>
  /// <param name="time">Time coordinates (e.g., days since well start).
  /// Only required for strategies like time and RDP comparisons.</param>
  /// <param name="rate">Rate coordinates (e.g., production rate).</param>
  /// <param name="predicted">Optional predicted values from an existing fit.
  /// If provided, weights may depend on residuals (prediction error).</param>
  /// <returns>Array of weights, one per point. Length must equal time.Count.</returns>
  double[] ComputeWeights(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<double>? predicted = null);

  /// <summary>
  /// Whether this strategy requires predicted values.
  /// Some strategies (like residual-based) can use the predictions; others ignore them.
  /// Returns false by default - strategies override if they use predictions.
  /// </summary>
  bool RequiresPredictions => false;
}
