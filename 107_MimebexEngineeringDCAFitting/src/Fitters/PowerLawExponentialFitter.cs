/*
 * Fits a four-parameter power-law-exponential decline, with parameters ordered [Qi, Di, D_inf, n],
 * by bounded Nelder–Mead minimisation of squared error, on log rates while UseLogError is true,
 * plus a penalty pushing D_inf below Di. Every entry point validates the inputs, derives bounds
 * from the observed rate range and builds a starting guess. It then runs either one long
 * optimisation (FitSimple, FitSimpleWithResult) or several shorter ones from spread-out start
 * points, keeping the highest R² (Fit, FitWithResult). When every multi-start run throws, the
 * single-run path serves as fallback. Final parameters always pass through CreateModel, which
 * forces D_inf strictly below Di.
 */
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting;
using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Engineering.DCA.Fitting.Penalties;
using Mimebex.Engineering.DCA.Fitting.Utils;

namespace Mimebex.Engineering.DCA.Fitting.Fitters;

/// <summary>
/// Fitting PowerLawExponentialDecline with Chain initial guess (default).
/// </summary>
public static class PowerLawExponentialFitter
{
    /// <summary>
    /// Whether to minimise the error on log rates. Default: true.
    /// </summary>
    public static bool UseLogError { get; } = true;
    /// <summary>
    /// Bounds for parameter indices 1 (Di), 2 (D_inf) and 3 (n); GetBounds copies them into the
    /// lower/upper arrays used for clamping, start points and the optimiser.
    /// </summary>
    public static double DiMin { get; } = 1e-6;
    public static double DiMax { get; } = 1.0;
    public static double DInfMin { get; } = 1e-6;
    public static double DInfMax { get; } = 0.5;
    public static double NMin { get; } = 0.1;
    public static double NMax { get; } = 2.0;
    /// <summary>
    /// GenerateMultiStartPoints truncates or pads its list to exactly this many start points, and
    /// each one costs a full optimisation in FitMultiStart.
    /// </summary>
    public static int MultiStartCount { get; } = 8;

    /// <summary>
    /// Whether to use Chain fitting for initial guess. Default: true.
    /// </summary>
    public static bool UseChainFitting { get; } = true;

    /// <summary>
    /// 获取边界，直接使用 rate
    /// </summary>
    private static void GetBounds(IReadOnlyList<double> rate, out double[] lower, out double[] upper)
    {
        // Qi is bounded from the observed extremes rather than the first sample: rates between 40
        // and 200 give Qi in [20, 400].
        double Qi_start = rate.Min();
        double Qi_end = rate.Max();
        lower = [Qi_start * 0.5, DiMin, DInfMin, NMin];
        upper = [2.0 * Qi_end, DiMax, DInfMax, NMax];
    }

    /// <summary>
    /// 创建 D_inf &lt; Di 的惩罚，确保 D(t) 递减
    /// 参数顺序：[Qi, Di, D_inf, n]
    /// </summary>
    private static RelationalPenalty CreateDinfLessThanDiPenalty()
    {
        // Indices 2 and 1 are D_inf and Di in the parameter order, so this relates D_inf to Di.
        return RelationalPenalty.LessThan(2, 1);
    }

    private static double[] EstimateInitialGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // The chain-fitting guess is tried only with at least 10 points; any exception it throws
        // drops through to the heuristic guess below.
        if (UseChainFitting && time.Count >= 10)
        {
            try
            {
                var chainStrategy = new InitialGuess.ArpsChainFittingStrategy();
                return chainStrategy.GetPowerLawExponentialGuess(time, rate, lower, upper);
            }
            catch { }
        }

        // Qi starts at the peak observed rate, clamped into its bounds.
        double Qi = Math.Min(Math.Max(rate.Max(), lower[0]), upper[0]);

        // Di is an exponential rate between samples 0 and 2: rates 100 and 81 at t=0 and t=2 give
        // -ln(0.81)/2 ≈ 0.105. It keeps 0.01 unless the rate strictly falls over that span.
        double Di = 0.01;
        if (rate.Count > 3)
        {
            double early_rate = rate[0];
            double early_t = time[2];
            double mid_rate = rate[2];
            if (early_rate > 0 && mid_rate > 0 && early_t > time[0])
            {
                double ratio = mid_rate / early_rate;
                if (ratio > 0 && ratio < 1)
                {
                    Di = -Math.Log(ratio) / (early_t - time[0]);
                    Di = Math.Min(Math.Max(Di, lower[1]), upper[1]);
                }
            }
        }

        // D_inf defaults to 20% of Di when the series is short or its tail does not fall.
        double D_inf = Di * 0.2;
        if (rate.Count > 10)
        {
            // The late window runs from a third of the series back to the last point: with 30
            // points it spans indices 19 to 29, and the resulting rate is capped at half of Di.
            int lateStart = rate.Count - 1;
            int lateMid = lateStart - rate.Count / 3;
            if (rate[lateStart] > 0 && rate[lateMid] > 0 &&
                time[lateStart] > time[lateMid])
            {
                double ratio = rate[lateStart] / rate[lateMid];
                if (ratio > 0 && ratio < 1)
                {
                    D_inf = -Math.Log(ratio) / (time[lateStart] - time[lateMid]);
                    D_inf = Math.Min(D_inf, Di * 0.5);
                }
            }
        }
        // Keeps D_inf within its bounds and at least 1e-6 below Di; the outer Min is applied last,
        // so that ceiling wins if it falls under the lower bound.
        D_inf = Math.Min(Math.Max(D_inf, lower[2]), Math.Min(upper[2], Di - 1e-6));

        // n comes from the ratio of the last-step decline to the first-step decline. For example,
        // 0.02 / 0.1 = 0.2 is raised to 0.3, while a ratio of 2 gives 1/2 = 0.5. It stays 0.5
        // unless both step declines are positive.
        double n = 0.5;
        if (rate.Count > 5 && Di > 0)
        {
            double d_initial = 0;
            if (rate[0] > 0 && rate[1] > 0 && time[1] > time[0])
            {
                d_initial = -Math.Log(rate[1] / rate[0]) / (time[1] - time[0]);
            }

            int lastIdx = rate.Count - 1;
            double d_final = 0;
            if (rate[lastIdx - 1] > 0 && rate[lastIdx] > 0 && time[lastIdx] > time[lastIdx - 1])
            {
                d_final = -Math.Log(rate[lastIdx] / rate[lastIdx - 1]) /
                          (time[lastIdx] - time[lastIdx - 1]);
            }

            if (d_initial > 0 && d_final > 0)
            {
                var declineRateRatio = d_final / d_initial;
                if (declineRateRatio < 1)
                {
                    n = Math.Min(0.8, Math.Max(0.3, declineRateRatio));
                }
                else
                {
                    n = Math.Min(1.0, Math.Max(0.5, 1.0 / declineRateRatio));
                }
            }
        }
        n = Math.Min(Math.Max(n, lower[3]), upper[3]);
        return [Qi, Di, D_inf, n];
    }

    /// <summary>
    /// Start points come in a fixed order: the base guess, then n variants within bounds, then
    /// scaled-Di variants, then random points. With a count of 8 that is the base, six n values and
    /// only the ×0.5 Di variant, so no random points are drawn.
    /// </summary>
    private static double[][] GenerateMultiStartPoints(double[] baseGuess, double[] lower, double[] upper, int count)
    {
        List<double[]> points = [baseGuess];
        // A fixed seed makes the random start points identical between calls, so repeated fits of
        // the same data agree.
        Random random = new Random(42);
        double[] nValues = [0.3, 0.5, 0.6, 0.7, 0.8, 1.0];
        foreach (double nVal in nValues)
        {
            if (points.Count >= count) break;
            if (nVal >= lower[3] && nVal <= upper[3])
            {
                double[] point = (double[])baseGuess.Clone();
                point[3] = nVal;
                points.Add(point);
            }
        }
        double[] diMultipliers = [0.5, 2.0, 0.1, 5.0];
        foreach (double mult in diMultipliers)
        {
            if (points.Count >= count) break;
            double[] point = (double[])baseGuess.Clone();
            point[1] = Math.Min(Math.Max(baseGuess[1] * mult, lower[1]), upper[1]);
            // D_inf is reset to 30% of the scaled Di so the start keeps D_inf below Di.
            point[2] = Math.Min(point[1] * 0.3, upper[2]);
            points.Add(point);
        }

        while (points.Count < count)
        {
            double[] randomPoint = new double[4];
            for (int p = 0; p < 4; p++)
            {
                double range = upper[p] - lower[p];
                randomPoint[p] = lower[p] + random.NextDouble() * range;
            }

            // Uniform sampling ignores the D_inf < Di relation, so offending samples get D_inf set
            // to 30% of their Di.
            if (randomPoint[2] >= randomPoint[1]) randomPoint[2] = randomPoint[1] * 0.3;
            points.Add(randomPoint);
        }

        return points.Take(count).ToArray();
    }

    /// <summary>
    /// The penalty only steers the optimiser, so the returned D_inf is clamped here to sit at least
    /// 1e-6 below Di before building the model.
    /// </summary>
    private static PowerLawExponentialDecline CreateModel(double[] parameters)
    {
        var Di = parameters[1];
        var D_inf = Math.Min(parameters[2], Di - 1e-6);
        return new PowerLawExponentialDecline(
            Qi: parameters[0],
            Di: Di,
            D_inf: D_inf,
            n: parameters[3]);
    }

    /// <summary>
    /// Fit PowerLawExponentialDecline model to decline data.
    /// Uses multi-start strategy for robustness.
    /// </summary>
    /// <param name="time">Time array in days (elapsed time)</param>
    /// <param name="rate">Production rates (BOE/d)</param>
    /// <param name="weights">Optional observation weights (1 = normal, 0 = masked)</param>
    /// <returns>Fitted decline model</returns>
    public static PowerLawExponentialDecline Fit(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        // Runs the multi-start search without statistics and drops the FitResult.
        var (model, _) = FitMultiStart(time, rate, weights, withStatistics: false);
        return model;
    }

    /// <summary>
    /// Fit with a single optimization run using initial guess only.
    /// Use this when speed is more important than robustness.
    /// </summary>
    /// <param name="time">Time array in days (elapsed time)</param>
    /// <param name="rate">Production rates (BOE/d)</param>
    /// <param name="weights">Optional observation weights (1 = normal, 0 = masked)</param>
    /// <returns>Fitted decline model</returns>
    public static PowerLawExponentialDecline FitSimple(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        // A single optimisation from the estimated guess with a 5000-iteration budget, compared
        // with 3000 for each multi-start run.
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out var lower, out var upper);

        double[] guessRaw = EstimateInitialGuess(time, rate, lower, upper);

        var dinfLessThanDiPenalty = CreateDinfLessThanDiPenalty();

        var initialModel = new PowerLawExponentialDecline(
            Qi: guessRaw[0], Di: guessRaw[1], D_inf: guessRaw[2], n: guessRaw[3]);

        var builder = new FitterBuilder().WithNelderMead(5000, 1e-8);
        // The error measure follows UseLogError, the same choice the other entry points make.
        builder = UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();
        var modelRaw = builder.WithBounds(lower, upper)
            .WithPenalty(dinfLessThanDiPenalty)
            .Fit(initialModel, time, rate, guessRaw, weights);

        // Raw optimiser parameters go through CreateModel so D_inf < Di holds in the returned
        // model.
        var modelFit = CreateModel(modelRaw);

        return modelFit;
    }

    /// <summary>
    /// Fit with full result including statistics.
    /// Uses multi-start strategy for robustness.
    /// </summary>
    /// <param name="time">Time array in days (elapsed time)</param>
    /// <param name="rate">Production rates (BOE/d)</param>
    /// <param name="weights">Optional observation weights (1 = normal, 0 = masked)</param>
    /// <returns>Fit result with statistics</returns>
    public static (PowerLawExponentialDecline Model, FitResult Result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        // Same multi-start search as Fit, but each run collects statistics and the winning
        // FitResult is returned with the model.
        return FitMultiStart(time, rate, weights, withStatistics: true);
    }

    private static (PowerLawExponentialDecline Model, FitResult Result) FitMultiStart(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        bool withStatistics)
    {
        // Bounds and the base guess are computed once and shared by all start points, so every run
        // searches the same box.
        ObservedDataValidator.ValidateInputs(time, rate, weights);
        GetBounds(rate, out var lower, out var upper);
        double[] initialGuesses = EstimateInitialGuess(time, rate, lower, upper);
        double[][] startPoints = GenerateMultiStartPoints(initialGuesses, lower, upper, MultiStartCount);

        var dinfLessThanDiPenalty = CreateDinfLessThanDiPenalty();

        FitResult? bestResult = null;
        // Starting at double.MinValue lets the first successful run win; ties keep the earlier
        // start point.
        double bestR2 = double.MinValue;

        foreach (double[] startPoint in startPoints)
        {
            // A run that throws is skipped, so one bad start point cannot abort the search.
            try
            {
                var initialModel = new PowerLawExponentialDecline(
                    Qi: startPoint[0], Di: startPoint[1], D_inf: startPoint[2], n: startPoint[3]);

                var builder = new FitterBuilder().WithNelderMead(3000, 1e-8);
                builder = UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();
                builder.WithBounds(lower, upper)
                    .WithPenalty(dinfLessThanDiPenalty);

                // withStatistics picks FitWithResult or FitCore; the best run is chosen by its
                // RSquared either way.
                var result = withStatistics
                    ? builder.FitWithResult(initialModel, time, rate, startPoint, weights)
                    : builder.FitCore(initialModel, time, rate, startPoint, weights);

                if (result.RSquared > bestR2)
                {
                    bestR2 = result.RSquared;
                    bestResult = result;
                }
            }
            catch
            {
            }
        }

        // Reached only when every start point threw. FitSimple then validates and fits again, and
        // a success result is built from the fallback model's parameters.
        if (bestResult == null)
        {
            var fallbackModel = FitSimple(time, rate, weights);
            var fallbackResult = FitResult.Success(
                [fallbackModel.Qi_intercept, fallbackModel.Di_intercept, fallbackModel.D_inf, fallbackModel.N],
                0.0, 1);
            return (fallbackModel, fallbackResult);
        }

        // Clamps the winning parameters through CreateModel, while bestResult keeps the
        // optimiser's raw values.
        var modelFit = CreateModel(bestResult.Parameters);

        return (modelFit, bestResult);
    }

    /// <summary>
    /// Fit with full result including statistics using a single run.
    /// </summary>
    /// <param name="time">Time array in days (elapsed time)</param>
    /// <param name="rate">Production rates (BOE/d)</param>
    /// <param name="weights">Optional observation weights (1 = normal, 0 = masked)</param>
    /// <returns>Fit result with statistics</returns>
    public static (PowerLawExponentialDecline Model, FitResult Result) FitSimpleWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        // Single-run counterpart of FitWithResult: same bounds, guess and 5000-iteration budget as
        // FitSimple, returning statistics as well.
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out var lower, out var upper);

        double[] initialGuesses = EstimateInitialGuess(time, rate, lower, upper);

        var dinfLessThanDiPenalty = CreateDinfLessThanDiPenalty();

        var initialModel = new PowerLawExponentialDecline(
            Qi: initialGuesses[0], Di: initialGuesses[1], D_inf: initialGuesses[2], n: initialGuesses[3]);

        var builder = new FitterBuilder().WithNelderMead(5000, 1e-8);
        builder = UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();
        var result = builder.WithBounds(lower, upper)
            .WithPenalty(dinfLessThanDiPenalty)
            .FitWithResult(initialModel, time, rate, initialGuesses, weights);

        // The model is clamped through CreateModel, but result.Parameters stays unclamped.
        var modelFit = CreateModel(result.Parameters);

        return (modelFit, result);
    }
}
