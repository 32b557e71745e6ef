using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.ModelSelection;

/// <summary>
/// Selects the best model using adjusted R-squared.
/// Adjusts R-squared based on the number of parameters to avoid overfitting.
/// </summary>
public sealed class AdjustedRSquaredSelector : IBestModelSelector
{
 /// <summary>
 /// Singleton instance for convenient access.
 /// </summary>
 public static readonly AdjustedRSquaredSelector Instance = new();

 private AdjustedRSquaredSelector() { }

 /// <inheritdoc />
 public ModelSelectionResult SelectBest(
  IReadOnlyList<DeclineModelBase> candidates,
  IReadOnlyList<double> time,
  IReadOnlyList<double> rate)
 {
  // Ties keep the earlier candidate because the comparison is strict.
  if (candidates.Count == 0)
   throw new ArgumentException("At least one candidate model is required.", nameof(candidates));

  DeclineModelBase? best = null;
  double bestScore = double.MinValue;

  foreach (DeclineModelBase model in candidates)
  {
   double score = ComputeScore(model, time, rate);
   if (score > bestScore)
   {
    bestScore = score;
    best = model;
   }
  }

  // The returned R² is the plain value for the winner, while bestScore is the adjusted one.
  double rSquared = ComputeRSquared(best!, time, rate);
  return new(best!, bestScore, rSquared, best!.GetType());
 }

 /// <summary>
 /// Computes the adjusted R-squared for a model.
 /// Adjusted R² = 1 - (1 - R²) * (n - 1) / (n - k - 1)
 /// where n = number of observations, k = number of parameters.
 /// </summary>
 /// <param name="model">The model.</param>
 /// <param name="time">The time data.</param>
 /// <param name="rate">The rate data.</param>
 /// <returns>The adjusted R-squared value.</returns>
 /// <remarks>
 /// Adjusted R² accounts for the number of predictors (parameters) in the model,
 /// penalizing complexity to prevent overfitting. Higher values indicate better fit
 /// while accounting for model complexity.
 /// </remarks>
 public double ComputeScore(DeclineModelBase model, IReadOnlyList<double> time, IReadOnlyList<double> rate)
 {
  int n = time.Count;
  int k = model.FreeParameterCount;
  double rSquared = ComputeRSquared(model, time, rate);

  // Adjusted R² = 1 - (1 - R²) * (n - 1) / (n - k - 1)
  if (n <= k + 1)
   return rSquared; // Not enough data for adjustment

  // Example: n = 20, k = 3 and R² = 0.9 give 1 - 0.1 * 19 / 16 = 0.88125.
  return 1.0 - (1.0 - rSquared) * (n - 1.0) / (n - k - 1.0);
 }

 private static double ComputeRSquared(DeclineModelBase model, IReadOnlyList<double> time, IReadOnlyList<double> rate)
 {
  // An empty rate list makes Average throw. Time and rate are indexed together, so they must have
  // equal length.
  double meanRate = rate.Average();
  double ssTot = 0.0;
  double ssRes = 0.0;

  for (int i = 0; i < time.Count; i++)
  {
   double observed = rate[i];
   double predicted = model.Rate(time[i]);
   ssTot += (observed - meanRate) * (observed - meanRate);
   ssRes += (observed - predicted) * (observed - predicted);
  }

  // A constant rate series gives ssTot = 0, and R² is reported as 1 whatever the residuals are.
  if (!(ssTot > 0.0))
   return 1.0;

  return 1.0 - ssRes / ssTot;
 }
}
