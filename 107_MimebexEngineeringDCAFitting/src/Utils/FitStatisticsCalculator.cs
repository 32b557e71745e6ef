using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Engineering.DCA.Fitting.Objectives;
using Mimebex.Numerics.Statistics;

namespace Mimebex.Engineering.DCA.Fitting.Utils;

/// <summary>
/// Regression statistics of a fitted model from the finite-difference Jacobian of its residuals.
/// </summary>
internal static class FitStatisticsCalculator
{
 /// <summary>
 /// Computes the statistics at the model's current parameters. Residuals are taken in the space
 /// the objective measured: log rates for <see cref="LogSseObjective"/>, rates otherwise.
 /// Parameters whose bounds are equal were held fixed, so they get no Jacobian column and a
 /// standard error of 0. The model's parameters are left as they were.
 /// </summary>
 public static FitStatistics Compute(
  DeclineModelBase model,
  IReadOnlyList<double> times,
  IReadOnlyList<double> rates,
  IReadOnlyList<double>? weights,
  IObjectiveFunction objective,
  double[] lower,
  double[] upper)
 {
  double[] fitted = (double[])model.Parameters.Clone();
  double? logEpsilon = objective is LogSseObjective log ? log.Epsilon : null;
  double Transform(double value) => logEpsilon is double eps ? Math.Log(value + eps) : value;

  double[] observed = [.. rates.Select(Transform)];

  IReadOnlyList<double> Residuals(double[] parameters)
  {
   model.Parameters = parameters;
   var residuals = new double[times.Count];
   for (int i = 0; i < times.Count; i++)
   {
    residuals[i] = Transform(model.Rate(times[i])) - observed[i];
   }
   return residuals;
  }

  try
  {
   int[] free = [.. Enumerable.Range(0, fitted.Length).Where(i => upper[i] > lower[i])];
   var residuals = Residuals(fitted);
   var jacobian = Regression.BuildJacobian(Residuals, fitted, free);

   // The total sum of squares is weighted about the weighted mean, in the same space as the
   // residuals.
   double weightSum = 0, weightedSum = 0;
   for (int i = 0; i < observed.Length; i++)
   {
    double w = weights?[i] ?? 1.0;
    weightSum += w;
    weightedSum += w * observed[i];
   }
   double mean = weightSum > 0 ? weightedSum / weightSum : 0.0;
   double totalSumOfSquares = 0;
   for (int i = 0; i < observed.Length; i++)
   {
    totalSumOfSquares += (weights?[i] ?? 1.0) * (observed[i] - mean) * (observed[i] - mean);
   }

   var statistics = Regression.Calculate(residuals, totalSumOfSquares, jacobian, weights);

   var standardErrors = new double[fitted.Length];
   for (int j = 0; j < free.Length; j++)
   {
    standardErrors[free[j]] = statistics.StandardErrors[j];
   }

   return new FitStatistics
   {
    RSquared = statistics.RSquared,
    RMSE = statistics.RMSE,
    ResidualStandardError = statistics.ResidualStandardError,
    DegreesOfFreedom = statistics.DegreesOfFreedom,
    StandardErrors = standardErrors,
   };
  }
  finally
  {
   model.Parameters = fitted;
  }
 }
}
