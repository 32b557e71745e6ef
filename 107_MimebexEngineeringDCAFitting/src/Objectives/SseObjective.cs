using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Objectives;

/// <summary>
/// Sum of squared errors objective function.
/// This is the classic least-squares objective for regression.
/// </summary>
public class SseObjective : IObjectiveFunction
{
 /// <inheritdoc />
 public double Compute(IReadOnlyList<double> observed, IReadOnlyList<double> predicted, IReadOnlyList<double>? weights)
 {
  if (observed.Count != predicted.Count)
   throw new ArgumentException($"observed.Count ({observed.Count}) must equal predicted.Count ({predicted.Count})");
  if (weights != null && observed.Count != weights.Count)
   throw new ArgumentException($"observed.Count ({observed.Count}) must equal weights.Count ({weights.Count})");

  double sum = 0.0;
  for (int i = 0; i < observed.Count; i++)
  {
   // The sign of the residual does not matter. Null weights mean an unweighted sum, and empty
   // lists give 0.
   double residual = predicted[i] - observed[i];
   double weight = weights != null ? weights[i] : 1.0;
   sum += weight * residual * residual;
  }

  return sum;
 }
}
