using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Penalties;

/// <summary>
/// Penalty function for relational parameter constraints.
/// Applies a weighted penalty when a constraint is violated.
/// </summary>
public class RelationalPenalty : IPenaltyFunction
{
 private readonly Func<double[], double> _penaltyFunction;

 /// <summary>
 /// Gets or sets the weight for the penalty.
 /// </summary>
 public double Weight { get; set; } = 1e10;

 /// <summary>
 /// Creates a relational penalty with a custom penalty function.
 /// </summary>
 /// <param name="penaltyFunction">The function that computes the penalty given parameters.</param>
 public RelationalPenalty(Func<double[], double> penaltyFunction)
 {
  _penaltyFunction = penaltyFunction ?? throw new ArgumentNullException(nameof(penaltyFunction));
 }

 /// <inheritdoc />
 public double Compute(double[] parameters)
 {
  double raw = _penaltyFunction(parameters);
  // Zero, negative and NaN raw values all map to no penalty, because the comparison fails for NaN.
  if (!(raw > 0))
   return 0.0;

  // Example: with the default weight 1e10, a violation of 0.001 adds 1e7.
  return Weight * raw;
 }

 /// <summary>
 /// Creates a penalty for p[i] >= p[j].
 /// </summary>
 /// <param name="i">Index of first parameter.</param>
 /// <param name="j">Index of second parameter.</param>
 /// <returns>A penalty function.</returns>
 public static RelationalPenalty GreaterOrEqual(int i, int j)
 {
  // A NaN comparison makes the constraint count as satisfied. A violation returns the positive gap
  // p[j] - p[i].
  return new RelationalPenalty(p =>
   !(p[i] < p[j])
    ? 0.0
    : p[j] - p[i]); // Violated: return |difference|
 }

 /// <summary>
 /// Creates a penalty for p[i] &lt;= p[j].
 /// </summary>
 /// <param name="i">Index of first parameter.</param>
 /// <param name="j">Index of second parameter.</param>
 /// <returns>A penalty function.</returns>
 public static RelationalPenalty LessOrEqual(int i, int j)
 {
  // A NaN comparison makes the constraint count as satisfied. A violation returns the positive gap
  // p[i] - p[j].
  return new RelationalPenalty(p =>
   !(p[i] > p[j])
    ? 0.0
    : p[i] - p[j]); // Violated: return |difference|
 }

 /// <summary>
 /// Creates a penalty for p[i] &lt; p[j].
 /// Note: Uses strict inequality with small epsilon to handle equality boundary correctly.
 /// </summary>
 /// <param name="i">Index of first parameter.</param>
 /// <param name="j">Index of second parameter.</param>
 /// <returns>A penalty function.</returns>
 public static RelationalPenalty LessThan(int i, int j)
 {
  // Equality counts as a violation and returns 1e-6. With the default weight this adds 1e4, so the
  // optimizer is pushed off p[i] == p[j].
  return new RelationalPenalty(p =>
   !(p[i] >= p[j])
    ? 0.0
    : p[i] - p[j] + 1e-6); // Violated: return difference + epsilon
 }
}
