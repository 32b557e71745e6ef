using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Engineering.DCA.Fitting.Objectives;
using Sigma = System.Math;

namespace Mimebex.Engineering.DCA.Fitting.ModelSelection;

/// <summary>
/// Selects the best decline curve analysis model using Akaike Information Criterion (AIC).
/// AIC = n * log(RSS/n) + 2 * k
/// </summary>
public sealed class AicSelector : IBestModelSelector
{
    public static readonly AicSelector Instance = new();

    private AicSelector() { }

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

        // A perfect fit (RSS of 0) gives a log of negative infinity, so that candidate outranks
        // every finite score.
        double aic = n * Sigma.Log(rss / n) + 2 * k;

        // Small-sample correction (AICc): AIC + 2k(k+1)/(n-k-1)
        if (n > k + 1)
        {
            // Applied only when n > k + 1; otherwise the denominator is zero or negative and the
            // plain AIC is returned. Example: n = 10, k = 3 adds 2·3·4/6 = 4.
            aic += (2.0 * k * (k + 1)) / (n - k - 1);
        }

        return aic;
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
        // give a total sum of squares of 0 and are reported as 1.0.
        return ssTotal > 0.0 ? 1.0 - (ssResidual / ssTotal) : 1.0;
    }
}
