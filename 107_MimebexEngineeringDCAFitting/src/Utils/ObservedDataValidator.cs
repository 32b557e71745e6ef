namespace Mimebex.Engineering.DCA.Fitting.Utils;

/// <summary>
/// Checks the observed series handed to the fitters before bounds or guesses are derived from them.
/// </summary>
public static class ObservedDataValidator
{
 /// <summary>
 /// Rate-time data: both lists present and of equal length, at least two points, finite values,
 /// strictly increasing times, non-negative rates, and weights (if any) of the same length, finite
 /// and non-negative.
 /// </summary>
 /// <exception cref="ArgumentNullException"><paramref name="time"/> or <paramref name="rate"/> is null.</exception>
 /// <exception cref="ArgumentException">Any other check fails.</exception>
 public static void ValidateInputs(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<double>? weights)
 {
  ValidatePair(time, rate, nameof(time), nameof(rate));

  for (int i = 1; i < time.Count; i++)
  {
   if (!(time[i] > time[i - 1]))
    throw new ArgumentException($"Time must be strictly increasing; time[{i}] = {time[i]} follows {time[i - 1]}.", nameof(time));
  }

  if (weights is null)
   return;

  if (weights.Count != time.Count)
   throw new ArgumentException($"weights.Count ({weights.Count}) must equal time.Count ({time.Count}).", nameof(weights));

  for (int i = 0; i < weights.Count; i++)
  {
   // Zero drops a point from the fit; negative and non-finite weights have no meaning.
   if (!double.IsFinite(weights[i]) || weights[i] < 0)
    throw new ArgumentException("Weight values must be finite and >= 0.", nameof(weights));
  }
 }

 /// <summary>
 /// Cumulative-time data: both lists present and of equal length, at least two points, finite
 /// and non-negative values.
 /// </summary>
 public static void ValidateCumulativeInputs(IReadOnlyList<double> time, IReadOnlyList<double> cumulative)
  => ValidatePair(time, cumulative, nameof(time), nameof(cumulative));

 /// <summary>
 /// Rate-cumulative data: both lists present and of equal length, at least two points, finite
 /// and non-negative values.
 /// </summary>
 public static void ValidateRateVersusCumulativeInputs(IReadOnlyList<double> cumulative, IReadOnlyList<double> rate)
  => ValidatePair(cumulative, rate, nameof(cumulative), nameof(rate));

 private static void ValidatePair(IReadOnlyList<double> x, IReadOnlyList<double> y, string xName, string yName)
 {
  ArgumentNullException.ThrowIfNull(x, xName);
  ArgumentNullException.ThrowIfNull(y, yName);

  if (x.Count != y.Count)
   throw new ArgumentException($"{xName}.Count ({x.Count}) must equal {yName}.Count ({y.Count}).", yName);
  if (x.Count < 2)
   throw new ArgumentException("At least 2 data points are required.", xName);

  for (int i = 0; i < x.Count; i++)
  {
   if (!double.IsFinite(x[i]))
    throw new ArgumentException($"{xName}[{i}] must be finite.", xName);
   if (!double.IsFinite(y[i]) || y[i] < 0)
    throw new ArgumentException($"{yName}[{i}] must be finite and non-negative.", yName);
  }
 }
}
