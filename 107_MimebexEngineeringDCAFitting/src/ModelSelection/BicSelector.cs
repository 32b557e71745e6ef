using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Engineering.DCA.Fitting.Objectives;
using Sigma = System.Math;

namespace Mimebex.Engineering.DCA.Fitting.ModelSelection;

/// <summary>
/// Selects the best decline curve analysis model using Bayesian Information Criterion (BIC).
/// BIC = n * log(RSS/n) + k * log(n)
/// </summary>
public sealed class BicSelector : IBestModelSelector
{
    public static readonly BicSelector Instance = new();

    private BicSelector() { }

    public ModelSelectionResult SelectBest(
        IReadOnlyList<DeclineModels.DeclineModelBase> candidates,
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate)
    {
        if (candidates.Count == 0)
        {
            throw new ArgumentException("At least one candidate model is required.", nameof(candidates));
        }

        DeclineModels.DeclineModelBase bestModel = null!;
        double bestScore = double.MaxValue;

        foreach (DeclineModels.DeclineModelBase candidate in candidates)
        {
            double score = ComputeScore(candidate, time, rate);
            // Strict comparison, so on a tie the earlier candidate in list order is kept.
            if (score < bestScore)
            {
                bestScore = score;
                bestModel = candidate;
            }
        }

        double rSquared = ComputeRSquared(bestModel, time, rate);

        return new ModelSelectionResult(
            bestModel,
            bestScore,
            rSquared,
            bestModel.GetType());
    }

    public double ComputeScore(
        DeclineModels.DeclineModelBase model,
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate)
    {
        int n = time.Count;
        int k = model.FreeParameterCount;
        double rss = SelectionResiduals.LogRss(model, time, rate);

        // The penalty per parameter is ln(n), against a flat 2 for AIC. BIC is the harsher of the
        // two from n = 8 (ln 8 ≈ 2.08). There is no small-sample correction here.
        return n * Sigma.Log(rss / n) + k * Sigma.Log(n);
    }

    private static double ComputeRSquared(DeclineModels.DeclineModelBase model, IReadOnlyList<double> time, IReadOnlyList<double> rate)
    {
        double mean = rate.Average();
        double ssTotal = 0.0;
        double ssResidual = 0.0;

        for (int i = 0; i < time.Count; i++)
        {
            double y = rate[i];
            double predicted = model.Rate(time[i]);
            ssTotal += (y - mean) * (y - mean);
            ssResidual += (y - predicted) * (y - predicted);
        }

        // R² is measured on linear rates, while the score uses log rates. Constant observed rates
        // report 1.0.
        return ssTotal > 0.0 ? 1.0 - (ssResidual / ssTotal) : 1.0;
    }
}
