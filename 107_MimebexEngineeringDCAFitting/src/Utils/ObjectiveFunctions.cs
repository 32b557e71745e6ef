using Mimebex.Engineering.DCA.Fitting.Objectives;

namespace Mimebex.Engineering.DCA.Fitting.Utils;

/// <summary>
/// The fitting objectives as plain functions of an observed and a predicted series.
/// </summary>
public static class ObjectiveFunctions
{
 /// <summary>
 /// Σ wᵢ(ŷᵢ − yᵢ)²; null weights weight every point by 1.
 /// </summary>
 public static double ComputeSse(IReadOnlyList<double> observed, IReadOnlyList<double> predicted, IReadOnlyList<double>? weights = null)
  => new SseObjective().Compute(observed, predicted, weights);

 /// <summary>
 /// Σ wᵢ(ln(ŷᵢ + ε) − ln(yᵢ + ε))² with ε = 1e-9.
 /// </summary>
 public static double ComputeLogSse(IReadOnlyList<double> observed, IReadOnlyList<double> predicted, IReadOnlyList<double>? weights = null)
  => new LogSseObjective().Compute(observed, predicted, weights);

 /// <summary>
 /// √(SSE/n).
 /// </summary>
 public static double ComputeRmse(IReadOnlyList<double> observed, IReadOnlyList<double> predicted)
 {
  if (observed.Count == 0)
   throw new ArgumentException("At least one point is required.", nameof(observed));
  return Math.Sqrt(ComputeSse(observed, predicted) / observed.Count);
 }

 /// <summary>
 /// 1 − SSE/TSS, with TSS about the mean of the observed values; 1 when TSS is 0.
 /// </summary>
 public static double ComputeRSquared(IReadOnlyList<double> observed, IReadOnlyList<double> predicted)
 {
  double sse = ComputeSse(observed, predicted);
  if (observed.Count == 0)
   throw new ArgumentException("At least one point is required.", nameof(observed));
  double mean = observed.Average();
  double tss = observed.Sum(y => (y - mean) * (y - mean));
  return tss > 0 ? 1 - sse / tss : 1.0;
 }
}
