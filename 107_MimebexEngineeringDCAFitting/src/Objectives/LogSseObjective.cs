using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Objectives;

/// <summary>
/// Log-transformed sum of squared errors.
/// Useful for data spanning multiple orders of magnitude - normalizes the scale.
/// </summary>
public class LogSseObjective : IObjectiveFunction
{
 /// <summary>
 /// Gets or sets a small value to prevent log(0).
 /// </summary>
 public double Epsilon { get; set; } = 1e-9;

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
   // Epsilon keeps zero rates finite. Errors become ratios, so 10 against 100 costs the same as
   // 1000 against 10000: (ln 0.1)² ≈ 5.30.
   double logPredicted = Math.Log(predicted[i] + Epsilon);
   double logObserved = Math.Log(observed[i] + Epsilon);
   double error = logPredicted - logObserved;

   double weight = weights != null ? weights[i] : 1.0;
   sum += weight * error * error;
  }

  return sum;
 }
}
