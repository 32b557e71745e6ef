using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Objectives;

/// <summary>
/// Huber loss objective function.
/// Combines properties of SSE and absolute error for robustness to outliers.
/// Quadratic for small errors, linear for large errors.
/// </summary>
public class HuberObjective : IObjectiveFunction
{
 /// <summary>
 /// Gets or sets the transition point between quadratic and linear behavior.
 /// </summary>
 public double Delta { get; set; } = 1.0;

 /// <inheritdoc />
 public double Compute(IReadOnlyList<double> observed, IReadOnlyList<double> predicted, IReadOnlyList<double>? weights)
 {
  // Length mismatches are rejected before summing. A null weights list means every point has
  // weight 1.
  if (observed.Count != predicted.Count)
   throw new ArgumentException($"observed.Count ({observed.Count}) must equal predicted.Count ({predicted.Count})");
  if (weights != null && observed.Count != weights.Count)
   throw new ArgumentException($"observed.Count ({observed.Count}) must equal weights.Count ({weights.Count})");

  double sum = 0.0;
  for (int i = 0; i < observed.Count; i++)
  {
   double error = predicted[i] - observed[i];
   double absError = Math.Abs(error);

   double weight = weights != null ? weights[i] : 1.0;

   // Both branches give 0.5 * Delta² at |error| = Delta, so the loss is continuous. Example: with
   // Delta 1, error 0.5 gives 0.125 and error 3 gives 2.5.
   if (absError <= Delta)
   {
    sum += weight * 0.5 * error * error;
   }
   else
   {
    sum += weight * Delta * (absError - 0.5 * Delta);
   }
  }

  return sum;
 }
}
