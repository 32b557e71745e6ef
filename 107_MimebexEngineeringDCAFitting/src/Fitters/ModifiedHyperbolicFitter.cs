using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;
using Mimebex.Engineering.DCA.Fitting.InitialGuess;
using Mimebex.Engineering.DCA.Fitting.Penalties;
using Mimebex.Engineering.DCA.Fitting.Utils;

namespace Mimebex.Engineering.DCA.Fitting.Fitters;

/// <summary>
/// Provides convenient fitting of Modified Hyperbolic decline to production rate–time data.
/// Implements Arps chain-fit approach: Exponential → Hyperbolic → Harmonic.
/// </summary>
public static class ModifiedHyperbolicFitter
{
    #region Configuration properties

    /// <summary>Minimum search bound for the initial decline rate (Di, per day).</summary>
    public static double DiMin { get; } = 1e-6;

    /// <summary>Maximum search bound for the initial decline rate (Di, per day).</summary>
    public static double DiMax { get; } = 1.0;

    /// <summary>Minimum search bound for the terminal decline rate (Dlim, per day).</summary>
    public static double DiLimMin { get; } = 1e-6;

    /// <summary>Maximum search bound for the terminal decline rate (Dlim, per day).</summary>
    public static double DiLimMax { get; } = 1.0;

    /// <summary>Minimum search bound for the b-factor.</summary>
    public static double BMin { get; } = 0.0;

    /// <summary>Maximum search bound for the b-factor.</summary>
    public static double BMax { get; } = 2.0;

    /// <summary>Whether to use log-SSE objective function.</summary>
    public static bool UseLogError { get; } = true;

    /// <summary>Number of multi-start initial conditions to try.</summary>
    public static int MultiStartCount { get; } = 5;

    /// <summary>Whether to use chain fitting (exponential → hyperbolic → harmonic) for initial guess.</summary>
    public static bool UseChainFitting { get; } = true;

    #endregion

    private static void GetBounds(
        IReadOnlyList<double> rate,
        out double[] lower,
        out double[] upper)
    {
        double minRate = rate.Min();
        double maxRate = rate.Max();
        
        // The order is qi, Di, Dlim, b, and the penalty, the guess and CreateModel all index into
        // it. qi spans half the lowest rate to twice the highest, so rates from 50 to 400 give
        // [25, 800].
        lower = new[] { minRate * 0.5, DiMin, DiLimMin, BMin };
        upper = new[] { 2.0 * maxRate, DiMax, DiLimMax, BMax };
    }

    private static RelationalPenalty CreateDlimLessThanDiPenalty()
    {
        // This ties index 2 (Dlim) to index 1 (Di). Reordering the parameter arrays would attach
        // the constraint to the wrong pair.
        return RelationalPenalty.LessThan(2, 1);
    }

    /// <summary>
    /// Estimates initial guess using chain-fitting approach from Arps (1945).
    /// </summary>
    private static double[] EstimateInitialGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // Try chain-fitting approach if enabled and have enough data
        if (UseChainFitting && time.Count >= 10)
        {
            // Chain fitting is tried only with at least 10 points. Any exception from it is
            // swallowed, and the heuristic below is used instead.
            try
            {
                var strategy = new ArpsChainFittingStrategy();
                return strategy.GetModifiedHyperbolicGuess(time, rate, lower, upper);
            }
            catch
            {
                // Fall through to simple estimation
            }
        }

        // Simple fallback estimation
        double qi = Math.Min(Math.Max(rate.Max(), lower[0]), upper[0]);
        
        // Estimate Di from early decline
        double di = 0.1;
        // This needs at least three points and two positive leading rates. Di is the exponential
        // rate between the first two points: 100 then 90, one day apart, gives ln(100/90) ≈ 0.105
        // per day. Rising or flat starts keep the 0.1 default.
        if (rate.Count > 2 && rate[0] > 0 && rate[1] > 0)
        {
            double ratio = rate[1] / rate[0];
            if (ratio > 0 && ratio < 1 && time[1] > time[0])
            {
                di = -Math.Log(ratio) / (time[1] - time[0]);
                di = Math.Min(Math.Max(di, lower[1]), upper[1]);
            }
        }
        
        // Dlim should be smaller than Di (enforces the relational constraint)
        // If rate data shows late-time decline, use it; otherwise derive from Di
        double dlim = di * 0.3; // Default: 30% of Di
        
        // Try to estimate Dlim from late-time data
        if (rate.Count > 10)
        {
            int lastIdx = rate.Count - 1;
            // The late window spans the last quarter of the points, so with 20 points it covers
            // indices 14 to 19. It needs at least 11 points.
            int lateIdx = lastIdx - rate.Count / 4;
            if (rate[lastIdx] > 0 && rate[lateIdx] > 0 && time[lastIdx] > time[lateIdx])
            {
                double lateRatio = rate[lastIdx] / rate[lateIdx];
                if (lateRatio > 0 && lateRatio < 1)
                {
                    double lateDi = -Math.Log(lateRatio) / (time[lastIdx] - time[lateIdx]);
                    // The late decline rate is capped at 80% of Di, so Dlim starts below Di.
                    dlim = Math.Min(lateDi, di * 0.8); // Cap at 80% of Di
                }
            }
        }
        
        // If the two limits cross, the outer Math.Min applies last, so the di - 1e-6 limit wins
        // over lower[2].
        dlim = Math.Min(Math.Max(dlim, lower[2]), Math.Min(upper[2], di - 1e-6));
        
        // b-factor: hyperbolic default, adjusted based on data
        double b = 0.5;
        // This needs at least six points. A zero first rate makes totalRatio 0.5 rather than
        // dividing by zero.
        if (rate.Count > 5)
        {
            double totalRatio = rate[0] > 0 ? rate[rate.Count - 1] / rate[0] : 0.5;
            double totalTime = time[time.Count - 1] - time[0];
            if (totalRatio > 0 && totalRatio < 1 && totalTime > 0)
            {
                // This is the rate ratio an exponential decline at Di would give over the whole
                // span, and b changes only when the data decline more slowly. With Di at 0.1 over
                // 10 days it is e^-1 ≈ 0.368, and an observed ratio of 0.5 gives b ≈ 1 -
                // ln(0.5/0.368) ≈ 0.69.
                double arithmetic = Math.Exp(-di * totalTime);
                if (arithmetic > 0 && arithmetic < totalRatio)
                {
                    b = Math.Min(1.5, Math.Max(0.3, 1.0 - Math.Log(totalRatio / arithmetic)));
                }
            }
        }
        
        b = Math.Min(Math.Max(b, lower[3]), upper[3]);
        
        return new[] { qi, di, dlim, b };
    }

    /// <summary>
    /// Generates multiple initial condition sets for multi-start optimisation.
    /// </summary>
    private static double[][] GenerateMultiStartPoints(
        double[] baseGuess,
        double[] lower,
        double[] upper,
        int count)
    {
        var points = new List<double[]> { baseGuess };
        // The fixed seed keeps the random start points, and so the chosen fit, the same from run
        // to run.
        var random = new Random(42);
        
        // Add constrained b-values
        var constrainedBValues = new[] { 0.3, 0.5, 0.7, 1.0, 1.5 };
        foreach (var bValue in constrainedBValues)
        {
            // The base guess takes the first slot. With MultiStartCount at 5, only the b values
            // 0.3, 0.5, 0.7 and 1.0 are used, and the random loop below does not run.
            if (points.Count >= count) break;
            if (bValue >= lower[3] && bValue <= upper[3])
            {
                // Cloning keeps baseGuess, which is the first start point, unchanged.
                var constrained = (double[])baseGuess.Clone();
                constrained[3] = bValue;
                // Dlim is reset to half of Di, so each b variant starts with Dlim below Di.
                constrained[2] = Math.Min(constrained[1] * 0.5, upper[2]); // Adjust Dlim
                points.Add(constrained);
            }
        }
        
        // Add random points within the bounds
        while (points.Count < count)
        {
            var perturbed = new double[4];
            for (int i = 0; i < 4; i++)
            {
                double range = upper[i] - lower[i];
                // Each parameter is drawn uniformly across its bound range. Only the Dlim-below-Di
                // order is repaired afterwards.
                perturbed[i] = lower[i] + random.NextDouble() * range;
            }
            
            // Ensure Dlim < Di
            if (perturbed[2] >= perturbed[1])
                perturbed[2] = perturbed[1] * 0.5;
            
            points.Add(perturbed);
        }
        
        // Take trims the list to count. With a count of 0 the list is empty, and FitMultiStart
        // falls back to FitSimple.
        return points.Take(count).ToArray();
    }

    /// <summary>
    /// Dlim is clamped to at most Di - 1e-6 whatever the optimiser returned. The built model can
    /// therefore differ slightly from the parameters in the accompanying FitResult.
    /// </summary>
    private static ModifiedHyperbolicDecline CreateModel(double[] parameters)
    {
        double qi = parameters[0];
        double di = parameters[1];
        double dlim = parameters[2];
        double b = parameters[3];
        
        // Ensure dlim < di to satisfy model constraint
        dlim = Math.Min(dlim, di - 1e-6);
        
        return new ModifiedHyperbolicDecline(qi, di, dlim, b);
    }

    /// <summary>
    /// Fits a Modified Hyperbolic decline model to the given observations.
    /// Uses multi-start optimisation with Arps constrained b-values.
    /// Parameter bounds and initial guess are derived from the observed rate.
    /// </summary>
    /// <param name="time">Observation times (days). Must be increasing and have the same length as <paramref name="rate"/>.</param>
    /// <param name="rate">Observed production rate at each time. Must be non-negative.</param>
    /// <param name="weights">Optional weights for each observation. Must have the same length as <paramref name="time"/>.</param>
    /// <returns>A calibrated <see cref="ModifiedHyperbolicDecline"/> instance.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="time"/> or <paramref name="rate"/> is null.</exception>
    /// <exception cref="ArgumentException">Collections have different lengths, fewer than two points, non-increasing time, or negative rate.</exception>
    /// <exception cref="InvalidOperationException">Optimisation failed to converge.</exception>
    public static ModifiedHyperbolicDecline Fit(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var (model, _) = FitMultiStart(time, rate, weights, withStatistics: false);
        return model;
    }

    /// <summary>
    /// Fits a Modified Hyperbolic model using simple single-start Nelder-Mead optimisation.
    /// Faster but may not find global optimum. Use Fit() for multi-start optimisation.
    /// </summary>
    /// <param name="time">Observation times (days).</param>
    /// <param name="rate">Observed production rate.</param>
    /// <param name="weights">Optional weights for each observation.</param>
    /// <returns>A calibrated <see cref="ModifiedHyperbolicDecline"/> instance.</returns>
    public static ModifiedHyperbolicDecline FitSimple(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out var lower, out var upper);

        var initialGuess = EstimateInitialGuess(time, rate, lower, upper);
        var dlimPenalty = CreateDlimLessThanDiPenalty();

        var startModel = new ModifiedHyperbolicDecline(
            initialGuess[0], initialGuess[1], initialGuess[2], initialGuess[3]);

        // The single start gets 5000 evaluations, against 3000 per start in the multi-start loop.
        var builder = new FitterBuilder()
            .WithNelderMead(5000, 1e-8);
        
        builder = UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();

        // The guess is passed both as startModel and as the explicit start vector.
        var result = builder
            .WithBounds(lower, upper)
            .WithPenalty(dlimPenalty)
            .Fit(startModel, time, rate, initialGuess, weights);
        
        return CreateModel(result);
    }

    /// <summary>
    /// Fits a Modified Hyperbolic decline model and returns both the model and fit statistics.
    /// Uses multi-start optimisation with Arps constrained b-values.
    /// </summary>
    public static (ModifiedHyperbolicDecline model, FitResult result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        return FitMultiStart(time, rate, weights, withStatistics: true);
    }

    /// <summary>
    /// Multi-start optimisation for Modified Hyperbolic.
    /// </summary>
    private static (ModifiedHyperbolicDecline model, FitResult result) FitMultiStart(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        bool withStatistics)
    {
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out var lower, out var upper);

        var baseGuess = EstimateInitialGuess(time, rate, lower, upper);
        var multiStartPoints = GenerateMultiStartPoints(baseGuess, lower, upper, MultiStartCount);
        
        var dlimPenalty = CreateDlimLessThanDiPenalty();

        FitResult? bestResult = null;
        // This starts at double.MinValue, so the first finite R² is accepted. A NaN R² never
        // compares greater and is dropped, and on a tie the earlier start is kept.
        double bestRSquared = double.MinValue;

        foreach (var startPoint in multiStartPoints)
        {
            // A start that throws is skipped, and the fit succeeds if any start returns a result.
            try
            {
                var startModel = new ModifiedHyperbolicDecline(
                    startPoint[0], startPoint[1], startPoint[2], startPoint[3]);

                var builder = new FitterBuilder()
                    .WithNelderMead(3000, 1e-8);
                
                builder = UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();
                builder.WithBounds(lower, upper).WithPenalty(dlimPenalty);

                var result = withStatistics
                    ? builder.FitWithResult(startModel, time, rate, startPoint, weights)
                    : builder.FitCore(startModel, time, rate, startPoint, weights);

                // Selection uses R² alone; the objective the optimiser minimised is not compared.
                if (result.RSquared > bestRSquared)
                {
                    bestRSquared = result.RSquared;
                    bestResult = result;
                }
            }
            catch
            {
                // Continue with next starting point
            }
        }

        // This is reached when every start threw or none gave a comparable R². Exceptions from
        // FitSimple propagate from here.
        if (bestResult == null)
        {
            // Fall back to simple single-start
            var model = FitSimple(time, rate, weights);
            // This FitResult is built from the model parameters rather than from a statistics run,
            // even when withStatistics is true.
            return (model, FitResult.Success(new[] { model.Qi, model.Di, model.Dlim, model.B }, 0.0, 1));
        }

        return (CreateModel(bestResult.Parameters), bestResult);
    }

    /// <summary>
    /// Fits Modified Hyperbolic using simple optimisation with statistics.
    /// </summary>
    public static (ModifiedHyperbolicDecline model, FitResult result) FitSimpleWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        // These are the same steps as FitSimple but with statistics returned, so the two should be
        // kept in step.
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out var lower, out var upper);

        var initialGuess = EstimateInitialGuess(time, rate, lower, upper);
        var dlimPenalty = CreateDlimLessThanDiPenalty();

        var startModel = new ModifiedHyperbolicDecline(
            initialGuess[0], initialGuess[1], initialGuess[2], initialGuess[3]);

        var builder = new FitterBuilder()
            .WithNelderMead(5000, 1e-8);
        
        builder = UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();

        var result = builder
            .WithBounds(lower, upper)
            .WithPenalty(dlimPenalty)
            .FitWithResult(startModel, time, rate, initialGuess, weights);
        
        return (CreateModel(result.Parameters), result);
    }
}
