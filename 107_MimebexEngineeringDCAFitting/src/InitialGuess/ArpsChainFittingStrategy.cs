using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Engineering.DCA.Fitting.Optimizers;
using Mimebex.Engineering.DCA.Fitting.Objectives;
using Mimebex.Numerics.Optimization;

namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

/// <summary>
/// Analyzes production data to determine optimal initial guesses by fitting Arps to early points.
/// Uses an iterative approach: fit Arps to expanding windows and use the drop in R² of the
/// Arps prefix fit to detect where the data transitions.
/// </summary>
public sealed class ArpsChainFittingStrategy
{
    /// <summary>
    /// Result of Arps chain analysis.
    /// </summary>
    public record ChainFitResult(
        double Qi,
        double Di,
        double B,
        double RSquared,
        int BestPointCount,
        int TransitionIndex,
        double TransitionTime,
        bool ArpsFitsWell);

    /// <summary>
    /// Analyzes time-rate data to find optimal Arps parameters for initial guess.
    /// </summary>
    public ChainFitResult Analyze(IReadOnlyList<double> time, IReadOnlyList<double> rate)
    {
        // Below MinPoints no fitting is done; a two-point heuristic is used instead.
        if (time.Count < MinPoints)
        {
            return SimpleEstimate(time, rate);
        }

        // Use adaptive stepping: larger step for large datasets
        int step = Math.Max(MinPoints, (time.Count - MinPoints) / MaxIterations);

        double bestRSquared = double.MinValue;
        double[] bestParams = [0, 0, 0];
        int bestPointCount = MinPoints;

        int transitionIndex = time.Count;
        // Starting at 0 means a fit with R² ≤ 0 is never taken as best. anyAccepted then stays
        // false, which leads to the throw below.
        double maxRSq = 0;
        bool transitionDetected = false;
        bool anyAccepted = false;
        int prevTransitionIndex = 0;
        Exception? lastFailure = null;

        for (int pointCount = MinPoints; pointCount <= time.Count; pointCount += step)
        {
            int effectivePointCount = Math.Min(pointCount, time.Count);
            var earlyTime = time.Take(effectivePointCount).ToList();
            var earlyRate = rate.Take(effectivePointCount).ToList();

            double[] weights = CreateEarlyWeights(effectivePointCount);

            try
            {
                var (qi, di, b, rSquared) = FitArps(earlyTime, earlyRate, weights);

                // Strict comparison, so the shortest window reaching a given R² wins.
                if (rSquared > maxRSq)
                {
                    maxRSq = rSquared;
                    bestRSquared = rSquared;
                    bestParams = [qi, di, b];
                    bestPointCount = effectivePointCount;
                    anyAccepted = true;
                }

                // A drop of more than RSquaredDropThreshold below the best R² so far places the
                // transition at the end of the last successful window before the drop.
                if (!transitionDetected && rSquared < maxRSq - RSquaredDropThreshold)
                {
                    transitionDetected = true;
                    transitionIndex = prevTransitionIndex > 0 ? prevTransitionIndex : effectivePointCount;
                }

                // The absolute threshold only applies once a window exceeds 2·MinPoints (10 by
                // default), so short prefixes cannot trigger it.
                if (!transitionDetected && rSquared < RSquaredThreshold && effectivePointCount > MinPoints * 2)
                {
                    transitionDetected = true;
                    transitionIndex = effectivePointCount;
                }

                // This is updated only on successful fits, so failed windows are skipped when
                // locating the transition.
                prevTransitionIndex = effectivePointCount;
            }
            catch (Exception ex)
            {
                // Window failures are tolerated; only the last one is kept for the error below.
                lastFailure = ex;
            }
        }

        if (!anyAccepted)
        {
            // No candidate ever produced an R² above zero, so the seed would be the
            // placeholder parameters rather than an Arps fit.
            throw new ArgumentException(
                $"No Arps prefix fit converged with an R-squared above zero, so there is no Arps fit to seed from ({time.Count} points, prefixes from {MinPoints}).",
                ConvergenceFailure(lastFailure));
        }

        // This keeps the index within [MinPoints, Count − 1]. When Count equals MinPoints, the Max
        // lifts it to Count, and the check below then takes the last time.
        transitionIndex = Math.Max(MinPoints, Math.Min(transitionIndex, time.Count - 1));
        double transitionTime = transitionIndex < time.Count ? time[transitionIndex] : time[^1];

        return new ChainFitResult(
            Qi: bestParams[0],
            Di: bestParams[1],
            B: bestParams[2],
            RSquared: bestRSquared,
            BestPointCount: bestPointCount,
            TransitionIndex: transitionIndex,
            TransitionTime: transitionTime,
            ArpsFitsWell: !transitionDetected || bestRSquared > RSquaredThreshold);
    }

    /// <summary>
    /// Gets initial guess for ModifiedHyperbolicDecline [Qi, Di, Dmin, B].
    /// </summary>
    public double[] GetModifiedHyperbolicGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        var result = Analyze(time, rate);

        double qi = Clamp(result.Qi, lower[0], upper[0]);
        double di = Clamp(result.Di, lower[1], upper[1]);
        double dmin;
        // A separate late decline is estimated only when Arps fits poorly and more than 5 points
        // follow the transition.
        if (!result.ArpsFitsWell && result.TransitionIndex < time.Count - 5)
        {
            dmin = EstimateLateDecline(time, rate, result.TransitionIndex);
        }
        else
        {
            dmin = di * 0.3;
        }
        // The cap keeps Dmin below Di. If lower[2] exceeds that cap, Clamp returns lower[2].
        dmin = Clamp(dmin, lower[2], Math.Min(upper[2], di - 1e-6));
        double b = Clamp(result.B, lower[3], upper[3]);

        return [qi, di, dmin, b];
    }

    /// <summary>
    /// Gets initial guess for TransientHyperbolicDecline [Qi, Di, B, Bi, Tt].
    /// </summary>
    public double[] GetTransientHyperbolicGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        var result = Analyze(time, rate);

        double qi = Clamp(result.Qi, lower[0], upper[0]);
        double di = Clamp(result.Di, lower[1], upper[1]);

        // b is raised to at least 2 and bi limited to at most 1, then bi is capped at b.
        double b = Math.Max(2.0, result.B);
        b = Clamp(b, lower[2], upper[2]);
        double bi = Math.Min(result.B, 1.0);
        bi = Clamp(bi, lower[3], Math.Min(upper[3], b));

        double tt;
        if (!result.ArpsFitsWell)
        {
            tt = result.TransitionTime;
        }
        else
        {
            // With a good Arps fit, the switch time defaults to a third of the largest time.
            tt = time.Max() / 3.0;
        }
        tt = Clamp(tt, lower[4], upper[4]);

        return [qi, di, b, bi, tt];
    }

    /// <summary>
    /// Gets initial guess for PowerLawExponential [Qi, Di, Dinf, n].
    /// </summary>
    public double[] GetPowerLawExponentialGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        var result = Analyze(time, rate);

        double qi = Clamp(result.Qi, lower[0], upper[0]);
        double di = result.Di;
        di = Clamp(di, lower[1], upper[1]);
        double dinf;
        if (!result.ArpsFitsWell && result.TransitionIndex < time.Count - 5)
        {
            dinf = EstimateLateDecline(time, rate, result.TransitionIndex);
        }
        else
        {
            dinf = di * 0.2;
        }
        // The cap keeps Dinf below Di. If lower[2] exceeds that cap, Clamp returns lower[2].
        dinf = Clamp(dinf, lower[2], Math.Min(upper[2], di - 1e-6));

        double n = EstimateTimeExponent(time, rate, result);
        n = Clamp(n, lower[3], upper[3]);

        return [qi, di, dinf, n];
    }

    /// <summary>
    /// RSquared is fixed at 0.5 rather than measured, and ArpsFitsWell is true, so the Get*Guess
    /// methods take their default branches.
    /// </summary>
    private ChainFitResult SimpleEstimate(IReadOnlyList<double> time, IReadOnlyList<double> rate)
    {
        double qi = rate.Count > 0 ? rate.Max() : 1000.0;

        double di = 0.1;
        double b = 0.5;

        if (rate.Count >= 2)
        {
            double earlyRate = rate[0];
            double lateRate = rate[1];

            if (earlyRate > 0 && lateRate > 0 && time[1] > time[0])
            {
                double rateRatio = lateRate / earlyRate;
                if (rateRatio > 0 && rateRatio < 1)
                {
                    // Example: 1000 then 900, one time unit apart, gives −ln 0.9 ≈ 0.105, clamped
                    // into [1e-6, 1].
                    di = -Math.Log(rateRatio) / (time[1] - time[0]);
                    di = Math.Max(1e-6, Math.Min(di, 1.0));
                }
            }
        }

        return new ChainFitResult(qi, di, b, 0.5, rate.Count, rate.Count, time.LastOrDefault(), true);
    }

    private static double[] CreateEarlyWeights(int count)
    {
        double[] weights = new double[count];
        for (int i = 0; i < count; i++)
        {
            // Weights run from 1.5 at the first point down towards exp(−0.5) + 0.5 ≈ 1.11 at the
            // last, so early points count about 1.35 times as much.
            weights[i] = Math.Exp(-0.5 * i / count) + 0.5;
        }
        return weights;
    }

    /// <summary>Surfaces the cause of a failed prefix-window fit: the typed optimizer failure when present, otherwise the original exception.</summary>
    private static Exception? ConvergenceFailure(Exception? failure) =>
        failure is ArgumentException { InnerException: MinimizerException cause }
            ? cause
            : failure;

    /// <summary>
    /// Fits an Arps (q = qi / (1 + b·di·t)^(1/b)) hyperbolic model to the supplied window.
    /// </summary>
    private static (double Qi, double Di, double B, double RSquared) FitArps(
        IReadOnlyList<double> subTime,
        IReadOnlyList<double> subRate,
        double[] weights)
    {
        double maxQ = subRate.Max();
        double minQ = subRate.Min();

        // qi may range from half the lowest to twice the highest rate in the window; di is in
        // [1e-6, 1] and b in [0, 2].
        double[] lower = [minQ * 0.5, 1e-6, 0.0];
        double[] upper = [maxQ * 2.0, 1.0, 2.0];

        double qi = maxQ;
        double di = 0.1;
        double b = 0.5;

        // di is seeded from the first two points when they decline; otherwise it stays at 0.1.
        if (subRate.Count >= 2 && subRate[0] > 0 && subRate[1] > 0)
        {
            double rateRatio = subRate[1] / subRate[0];
            if (rateRatio > 0 && rateRatio < 1 && subTime[1] > subTime[0])
            {
                di = -Math.Log(rateRatio) / (subTime[1] - subTime[0]);
                di = Math.Max(lower[1], Math.Min(di, upper[1]));
            }
        }

        double[] initialGuess = [qi, di, b];
        var initialModel = new ArpsHyperbolicDecline(qi: initialGuess[0], di: initialGuess[1], b: initialGuess[2]);

        var fitter = new FitterBuilder()
            .WithNelderMead(maxIterations: 1000, tolerance: 1e-8)
            .WithLogSse(1e-9)
            .WithBounds(lower, upper)
            .FitCore(initialModel, subTime, subRate, initialGuess, weights);

        double[] fitted = fitter.Parameters;
        double rSquared = fitter.RSquared;

        return (fitted[0], fitted[1], fitted[2], rSquared);
    }

    private static double EstimateLateDecline(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        int startIndex)
    {
        int n = time.Count;
        // At least two points must follow startIndex; otherwise 0.05 is returned.
        if (startIndex >= n - 2) return 0.05;

        int endIdx = n - 1;
        // Example: startIndex 10 and 31 points measure the decline between indices 20 and 30.
        int midIdx = (startIndex + endIdx) / 2;

        if (rate[endIdx] > 0 && rate[midIdx] > 0 && time[endIdx] > time[midIdx])
        {
            double rateRatio = rate[endIdx] / rate[midIdx];
            if (rateRatio > 0 && rateRatio < 1)
            {
                double dmin = -Math.Log(rateRatio) / (time[endIdx] - time[midIdx]);
                // The result is capped at 0.5.
                return Math.Max(1e-6, Math.Min(dmin, 0.5));
            }
        }

        return 0.05;
    }

    private static double EstimateTimeExponent(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        ChainFitResult arpsResult)
    {
        if (time.Count < 5) return 0.5;

        double logRateEarly = 0;
        double logRateLate = 0;
        if (rate[0] > 0 && rate[1] > 0 && time[1] > time[0])
        {
            logRateEarly = -Math.Log(rate[1] / rate[0]) / (time[1] - time[0]);
        }

        int n = time.Count;
        if (rate[n - 2] > 0 && rate[n - 1] > 0 && time[n - 1] > time[n - 2])
        {
            logRateLate = -Math.Log(rate[n - 1] / rate[n - 2]) / (time[n - 1] - time[n - 2]);
        }

        // Both end intervals must be declining. The ratio of late to early decline is bucketed, so
        // a slower late decline maps to a smaller exponent.
        if (logRateEarly > 0 && logRateLate > 0)
        {
            double ratio = logRateLate / logRateEarly;
            if (ratio < 0.5) return 0.3;
            if (ratio < 0.8) return 0.5;
            if (ratio < 1.2) return 0.7;
            return 1.0;
        }

        return 0.5;
    }

    private static double Clamp(double value, double min, double max) =>
        Math.Max(min, Math.Min(value, max));

    /// <summary>
    /// MinPoints and MaxIterations must be positive. MaxIterations divides the step size, and a
    /// zero step would never advance the window loop.
    /// </summary>
    public int MinPoints { get; set; } = 5;
    public int MaxIterations { get; set; } = 10;
    public double RSquaredThreshold { get; set; } = 0.95;
    public double RSquaredDropThreshold { get; set; } = 0.02;
}
