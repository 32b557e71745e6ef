using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Engineering.DCA.Fitting.Fallback;
using Mimebex.Engineering.DCA.Fitting.InitialGuess;
using Mimebex.Engineering.DCA.Fitting.Penalties;
using Mimebex.Engineering.DCA.Fitting.Utils;
using Mimebex.Engineering.DCA.Fitting.Validators;
using Mimebex.Numerics.Optimization;
using System.Runtime.ExceptionServices;

namespace Mimebex.Engineering.DCA.Fitting.Fitters;

/// <summary>
/// Provides methods for fitting a transient hyperbolic decline model to rate-time data.
/// </summary>
public static class TransientHyperbolicFitter
{
    /// <summary>Lower bound for initial nominal decline rate (1/day).</summary>
    public static double DiMin { get; } = 0.000001;

    /// <summary>Upper bound for initial nominal decline rate (1/day).</summary>
    public static double DiMax { get; } = 0.5;

    /// <summary>Lower bound for initial b-factor.</summary>
    public static double BiMin { get; } = 0.5;

    /// <summary>Upper bound for initial b-factor.</summary>
    public static double BiMax { get; } = 4.0;

    /// <summary>Lower bound for terminal b-factor.</summary>
    public static double BfMin { get; } = 0.0;

    /// <summary>Upper bound for terminal b-factor.</summary>
    public static double BfMax { get; } = 2.0;

    /// <summary>Lower bound for transition time (days).</summary>
    public static double TelfMin { get; } = 10.0;

    /// <summary>Upper bound for transition time (days).</summary>
    public static double TelfMax { get; } = 5000.0;

    // Returns the window-dependent Telf lower bound and Di upper bound. The Telf lower
    // bound is capped by the larger of the median positive time-step and a twentieth of
    // the span; the Di upper bound grows as 200/span for short series, up to
    // ShortWindowDiCeiling.
    internal static (double TelfMin, double DiMax) WindowBounds(IReadOnlyList<double> time)
    {
        // The span is the largest time value, not last minus first. A series with no positive time
        // keeps the static bounds, which also keeps 200/span from dividing by zero.
        double span = time.Max();
        if (span <= 0.0)
            return (TelfMin, DiMax);

        // Only positive steps are collected, so repeated or backward time stamps cannot pull the
        // typical step down to zero.
        var steps = new List<double>(time.Count);
        for (int i = 1; i < time.Count; i++)
        {
            double step = time[i] - time[i - 1];
            if (step > 0.0)
                steps.Add(step);
        }

        double meanStep = 0.0;
        if (steps.Count > 0)
        {
            steps.Sort();
            int mid = steps.Count / 2;
            // This is the median of the positive steps. For an even count the two middle steps are
            // averaged, so steps 1, 2, 4, 8 give 3.
            meanStep = steps.Count % 2 == 1 ? steps[mid] : 0.5 * (steps[mid - 1] + steps[mid]);
        }

        // For a 60-day span with daily steps, max(1, 3) = 3, so Telf may go down to 3 instead of
        // 10. Long series keep 10 because the outer Min caps the bound at TelfMin.
        double telfMin = Math.Min(TelfMin, Math.Max(meanStep, span / 20.0));
        // For a 50-day span, 200/50 allows Di up to 4 per day. A 1-day span gives 200, which the
        // ceiling cuts to 100. Spans of 400 days or more keep 0.5.
        double diMax = Math.Min(ShortWindowDiCeiling, Math.Max(DiMax, 200.0 / span));
        return (telfMin, diMax);
    }

    private static void GetInitialGuessAndBounds(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        out double[] init,
        out double[] lower,
        out double[] upper)
    {
        var (telfMin, diMax) = WindowBounds(time);

        // qi starts at the peak rate rather than the first rate. Its bounds run from half the
        // lowest rate to twice the highest.
        double qi = rate.Max();
        double qiMin = rate.Min();
        double qiMax = rate.Max();
        double di = 0.01;

        // Estimate Di from the decline between the first two observations: if the rate falls to a fraction r of its
        // initial value over the first interval dt, then Di ~= -ln(r) / dt.
        if (rate.Count > 2 && rate[0] > 0.0 && rate[1] > 0.0 && time[1] > time[0])
        {
            double ratio = rate[1] / rate[0];
            // Only a falling first step gives an estimate; a flat or rising start keeps 0.01. For
            // example, a drop from 100 to 80 over 10 days gives -ln(0.8)/10, about 0.0223.
            if (ratio > 0.0 && ratio < 1.0)
            {
                di = -Math.Log(ratio) / (time[1] - time[0]);
                // The estimate is clamped to the window's Di range so the start lies inside the
                // bounds.
                di = Math.Min(Math.Max(di, DiMin), diMax);
            }
        }
        double bi = 2.0;
        double bf = 0.5;
        // Telf starts at a third of the span, capped at one year, then is pulled inside the
        // bounds. A 600-day span starts at 200.
        double telf = Math.Min(time.Max() / 3.0, 365.0);
        telf = Math.Min(Math.Max(telf, telfMin), TelfMax);

        // Parameter order is qi, Di, Bi, Bf, Telf. The penalty, model construction and challenger
        // starts all index by this order.
        init = [qi, di, bi, bf, telf];
        lower = [qiMin * 0.5, DiMin, BiMin, BfMin, telfMin];
        upper = [qiMax * 2.0, diMax, BiMax, BfMax, TelfMax];
    }

    private static RelationalPenalty CreateBiGreaterThanBfPenalty()
    {
        // The penalty is zero while Bi >= Bf and grows linearly with the gap otherwise. This makes
        // the rule soft, so the optimizer may still visit Bi < Bf.
        return new RelationalPenalty(p => p[2] >= p[3] ? 0.0 : p[3] - p[2]);
    }

    private static TransientHyperbolicDecline CreateModelFromResult(double[] parameters)
    {
        double bi = parameters[2];
        double bf = parameters[3];
        // Because the penalty is soft, a result may end with Bi < Bf. Lowering Bf to Bi makes
        // every returned model satisfy Bi >= Bf.
        if (bi < bf)
            bf = bi;

        return new TransientHyperbolicDecline(
            qi: parameters[0],
            di: parameters[1],
            bi: bi,
            bf: bf,
            telf: parameters[4]);
    }

    /// <summary>
    /// Cap on the analytic Di upper bound for short windows, used in WindowBounds.
    /// </summary>
    private const double ShortWindowDiCeiling = 100.0;
    /// <summary>
    /// Passed to every Nelder-Mead configuration in this class.
    /// </summary>
    private const int StartEvaluations = 5000;

    /// <summary>
    /// Canonical terminal b-factor used for challenger starts and for an unidentified transition.
    /// </summary>
    private const double CanonicalBf = 0.5;

    /// <summary>
    /// Multiple of the largest observed time used as the canonical Telf of an unidentified transition.
    /// </summary>
    private const double UnidentifiedTelfFactor = 6.3;
    private const double FixedBi = 2.0;

    /// <summary>
    /// Runs a multi-start Nelder-Mead search and keeps the start with the lowest weighted SSE.
    /// A start that fails to converge is skipped; the first such failure is rethrown only
    /// when no start succeeds.
    /// </summary>
    /// <remarks>
    /// Attempt 0 uses the default initial guess; the challenger starts follow. A later start
    /// replaces the current best only when it improves the SSE by more than a small fraction
    /// of the total sum of squares.
    /// </remarks>
    private static (TransientHyperbolicDecline Model, double[] Lower, double[] Upper, int Attempts) FitMultiStart(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        double? fixedBi)
    {
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetInitialGuessAndBounds(time, rate, out var init, out var lower, out var upper);

        if (fixedBi.HasValue)
        {
            double bi = fixedBi.Value;
            // Equal lower and upper bounds pin Bi. The start is set to the same value so it lies
            // inside the box.
            lower[2] = upper[2] = init[2] = bi;
        }

        var penalty = CreateBiGreaterThanBfPenalty();

        const double tolerance = 1e-8;

        // One millionth of the total sum of squares about the weighted mean. It is both the margin
        // a later start must beat and the SSE cost allowed for the canonical transition. If all
        // rates are equal the margin is zero, and any strictly lower SSE wins.
        double threshold = 1e-6 * TotalSumOfSquares(rate, weights);
        double[]? bestParameters = null;
        double bestSse = double.PositiveInfinity;
        int attempts = 0;
        ArgumentException? firstFailure = null;

        void RunStart(double[] start)
        {
            attempts++;
            try
            {
                var startModel = new TransientHyperbolicDecline(lower[0], lower[1], lower[2], lower[3], lower[4]);
                var candidate = new FitterBuilder()
                    .WithNelderMead(StartEvaluations, tolerance)
                    .WithSse()
                    .WithBounds(lower, upper)
                    .WithPenalty(penalty)
                    .FitCore(startModel, time, rate, start, weights);
                // Starts are compared on the model actually returned (Bf lowered to Bi) and on
                // plain weighted SSE, without the penalty.
                double sse = WeightedSse(CreateModelFromResult(candidate.Parameters), time, rate, weights);
                // Ties and gains within the threshold keep the earlier start, so attempt 0 stands
                // unless a challenger is clearly better.
                if (bestParameters == null || sse < bestSse - threshold)
                {
                    bestParameters = candidate.Parameters;
                    bestSse = sse;
                }
            }
            catch (ArgumentException ex) when (FitterBuilder.IsNonConvergence(ex))
            {
                // This start did not converge; the other starts still decide the fit.
                firstFailure ??= ex;
            }
        }

        RunStart(init);

        // With Bi fixed, challengers use only that value. Otherwise 3 b-factors times 4 Telf
        // values give 12 challengers, 13 starts in all.
        double[] challengerBi = fixedBi.HasValue ? [fixedBi.Value] : ChallengerBi;
        foreach (var start in ChallengerStarts(time, rate, weights, init, lower, upper, challengerBi))
            RunStart(start);

        // firstFailure is set here because every start either records a best or records a
        // non-convergence; other exceptions leave RunStart directly. Capture().Throw() keeps the
        // original stack trace.
        if (bestParameters == null)
            ExceptionDispatchInfo.Capture(firstFailure!).Throw();

        var model = CreateModelFromResult(bestParameters!);
        // The canonical check uses the chosen start's SSE and the same threshold that ranked the
        // starts.
        model = FixUnidentifiedTransition(model, bestSse, threshold, time, rate, weights, lower[4]);
        return (model, lower, upper, attempts);
    }

    /// <summary>
    /// Challenger starts seeded from an Arps hyperbolic fit. Each challenger b-factor is paired
    /// with a Telf grid of <c>lower[4]</c>, <c>t_max/10</c>, <c>t_max/5</c> and <c>t_max/3</c>,
    /// with Bf = min(0.5, Bi).
    /// </summary>
    private static IEnumerable<double[]> ChallengerStarts(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        double[] init,
        double[] lower,
        double[] upper,
        IReadOnlyList<double> challengerBi)
    {
        double qi = init[0];
        double di = init[1];
        try
        {
            // The iterator is lazy, so this Arps fit runs only after attempt 0. Only minimizer and
            // argument failures fall back to the initial guess; other exceptions propagate.
            var arps = ArpsHyperbolicFitter.Fit(time, rate, weights);
            qi = arps.Qi;
            di = arps.Di;
        }
        catch (Exception ex) when (ex is MinimizerException or ArgumentException)
        {
            // No Arps level available; the initial guess seeds the challenger starts.
        }

        // Arps values can lie outside this model's bounds, so they are clamped before seeding.
        qi = Math.Clamp(qi, lower[0], upper[0]);
        di = Math.Clamp(di, lower[1], upper[1]);

        double cut = time.Max();
        // With t_max 300 and lower Telf 10, the grid is 10, 30, 60, 100. Each value is clamped
        // again below, because t_max/10 can fall under the lower bound.
        double[] telfs = [lower[4], cut / 10.0, cut / 5.0, cut / 3.0];
        foreach (var bi in challengerBi)
            foreach (var telf in telfs)
                yield return [qi, di, bi, Math.Min(CanonicalBf, bi), Math.Clamp(telf, lower[4], upper[4])];
    }

    private static readonly double[] ChallengerBi = [1.0, 2.0, 3.0];

    /// <summary>
    /// Replaces the fitted transition by its canonical form — Bf = min(0.5, Bi) and Telf at
    /// the unidentified default — when doing so raises the weighted SSE by no more than
    /// <paramref name="threshold"/>.
    /// </summary>
    private static TransientHyperbolicDecline FixUnidentifiedTransition(
        TransientHyperbolicDecline model,
        double modelSse,
        double threshold,
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        double telfMin)
    {
        double bfCanon = Math.Min(CanonicalBf, model.Bi);
        // With t_max 300 the canonical Telf is 6.3 × 300 = 1890. With t_max 1000 it would be 6300,
        // which is capped at 5000. Either way the transition is placed beyond the observed data.
        double telfCanon = Math.Min(Math.Max(telfMin, UnidentifiedTelfFactor * time.Max()), TelfMax);
        // An exact match means the model is already canonical, so the SSE is not recomputed.
        if (bfCanon == model.Bf && telfCanon == model.Telf)
            return model;

        var canonical = new TransientHyperbolicDecline(model.Qi, model.Di, model.Bi, bfCanon, telfCanon);
        // The canonical form is kept whenever it costs at most the threshold in SSE; otherwise the
        // fitted transition stands.
        return WeightedSse(canonical, time, rate, weights) <= modelSse + threshold ? canonical : model;
    }

    private static double WeightedSse(
        TransientHyperbolicDecline model,
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights)
    {
        double sse = 0.0;
        for (int i = 0; i < time.Count; i++)
        {
            double residual = model.Rate(time[i]) - rate[i];
            // Null weights count every point with weight 1.
            sse += (weights?[i] ?? 1.0) * residual * residual;
        }

        return sse;
    }

    private static double TotalSumOfSquares(
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights)
    {
        double weightSum = 0.0;
        double weightedRateSum = 0.0;
        for (int i = 0; i < rate.Count; i++)
        {
            double weight = weights?[i] ?? 1.0;
            weightSum += weight;
            weightedRateSum += weight * rate[i];
        }

        // A weight sum of zero or less takes the mean as 0 instead of dividing by it.
        double mean = weightSum > 0.0 ? weightedRateSum / weightSum : 0.0;
        double sum = 0.0;
        for (int i = 0; i < rate.Count; i++)
        {
            double residual = rate[i] - mean;
            sum += (weights?[i] ?? 1.0) * residual * residual;
        }

        return sum;
    }

    /// <summary>
    /// Fits the transient hyperbolic decline model to the provided time and rate data using Nelder-Mead optimization.
    /// </summary>
    /// <param name="time">A read-only list of time values, typically in days. The sequence must be ordered as the observations were recorded.</param>
    /// <param name="rate">A read-only list of observed rate values corresponding to each time value.</param>
    /// <param name="weights">Optional list of weights for each observation. If provided, must have same length as time and rate.
    /// Higher weights give more influence.</param>
    /// <returns>TransientHyperbolicDecline model with fitted parameters.</returns>
    public static TransientHyperbolicDecline Fit(IReadOnlyList<double> time, IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
        => FitMultiStart(time, rate, weights, fixedBi: null).Model;

    /// <summary>
    /// Fits the transient hyperbolic decline model from a single Nelder-Mead start.
    /// <see cref="Fit"/> uses the multi-start search.
    /// </summary>
    public static TransientHyperbolicDecline FitSimple(IReadOnlyList<double> time, IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
        => CreateModelFromResult(FitSimpleCore(time, rate, weights).Parameters);

    private static FitResult FitSimpleCore(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        bool withStatistics = false)
    {
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        // Calculate smart initial guesses and bounds
        GetInitialGuessAndBounds(time, rate, out var init, out var lower, out var upper);

        // Configure fitter with:
        // Nelder-Mead optimizer
        // SSE loss function with optional weighting
        // IPenaltyFunction penalty for Bi >= Bf constraint
        var penalty = CreateBiGreaterThanBfPenalty();

        var builder = new FitterBuilder()
            .WithNelderMead(StartEvaluations, 1e-8)
            .WithSse()
            .WithBounds(lower, upper)
            .WithPenalty(penalty);

        var startModel = new TransientHyperbolicDecline(init[0], init[1], init[2], init[3], init[4]);
        // Only FitSimpleWithResult asks for statistics; the other simple paths use the bare fit.
        return withStatistics
            ? builder.FitWithResult(startModel, time, rate, init, weights)
            : builder.FitCore(startModel, time, rate, init, weights);
    }

    /// <summary>Fits the transient hyperbolic decline model with the initial b-factor fixed at 2.0.</summary>
    public static TransientHyperbolicDecline FitWithFixedBi(IReadOnlyList<double> time, IReadOnlyList<double> rate)
        => FitMultiStart(time, rate, weights: null, fixedBi: FixedBi).Model;

    /// <summary>
    /// Fits the transient hyperbolic decline model and returns the underlying FitResult.
    /// </summary>
    /// <param name="time">Sequence of times (e.g. days), in observation order.</param>
    /// <param name="rate">Observed rates corresponding to each time value.</param>
    /// <param name="weights">Optional list of weights for each observation. If provided, must have same length as time and rate.</param>
    /// <param name="minRSquared">Minimum acceptable R-squared. If null, uses <see cref="DefaultMinRSquared"/>.</param>
    /// <returns>
    /// Tuple containing the fitted TransientHyperbolicDecline model and the underlying FitResult with fitted parameters, acceptance status, R-squared, fit statistics and the number of starts attempted.
    /// </returns>
    public static (TransientHyperbolicDecline Model, FitResult Result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null,
        double? minRSquared = null)
    {
        var (model, lower, upper, attemptCount) = FitMultiStart(time, rate, weights, fixedBi: null);
        var parameters = new[]
        {
            model.Qi,
            model.Di,
            model.Bi,
            model.Bf,
            model.Telf
        };

        // A null minRSquared falls back to DefaultMinRSquared, 0.85.
        double threshold = minRSquared ?? DefaultMinRSquared;
        var rSquaredValidator = new RSquaredValidator(threshold);
        double rSquared = FitResult.ComputeRSquared(model, time, rate);

        var result = rSquaredValidator.IsAcceptable(model, time, rate, lower, upper)
            ? FitResult.Success(parameters, rSquared, attemptCount)
            : FitResult.Rejected(
                parameters,
                rSquared,
                rSquaredValidator.GetRejectionReason(model, time, rate, lower, upper)
                    ?? "R-squared below threshold",
                attemptCount);

        // This builder never fits. It only computes statistics for the chosen model, using the
        // same bounds and penalty the search used.
        var builder = new FitterBuilder()
            .WithNelderMead(StartEvaluations, 1e-8)
            .WithSse()
            .WithBounds(lower, upper)
            .WithPenalty(CreateBiGreaterThanBfPenalty());

        // The with-expression copies the result record, adding Statistics and leaving the
        // acceptance status unchanged.
        return (model, result with { Statistics = builder.ComputeStatistics(model, time, rate, weights) });
    }

    /// <summary>
    /// Fits the transient hyperbolic decline model and returns the fitted model
    /// with the underlying FitResult (simple Nelder-Mead path).
    /// </summary>
    public static (TransientHyperbolicDecline Model, FitResult Result) FitSimpleWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitSimpleCore(time, rate, weights, withStatistics: true);
        return (CreateModelFromResult(result.Parameters), result);
    }

    /// <summary>
    /// Default population size for the differential evolution optimizer.
    /// Larger populations improve exploration but increase runtime.
    /// </summary>
    public static int PopulationSize { get; } = 100;

    /// <summary>
    /// Default maximum number of generations for the differential evolution optimizer.
    /// </summary>
    public static int MaxGenerations { get; } = 1000;

    /// <summary>
    /// Default random seed for the differential evolution optimizer.
    /// 42 provides reproducible results for testing and debugging.
    /// </summary>
    public static int? RandomSeed { get; } = 42;

    /// <summary>
    /// Default minimum R-squared threshold for accepting a fit.
    /// </summary>
    public static double DefaultMinRSquared { get; } = 0.85;

    /// <summary>
    /// Default maximum number of attempts for the robust fitting fallback.
    /// </summary>
    public static int DefaultMaxAttempts { get; } = 5;

    /// <summary>
    /// Fits the transient hyperbolic decline model using explicit weight strategy.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Unlike <see cref="FitWithResult"/>, this method requires an explicit weight strategy
    /// to ensure the caller makes an informed decision about the weighting.
    /// </para>
    /// <para>
    /// Use <see cref="EqualWeights"/> for standard fitting, or supply a weight strategy based on
    /// external knowledge.
    /// </para>
    /// </remarks>
    /// <param name="time">Sequence of times (e.g. days), in observation order.</param>
    /// <param name="rate">Observed rates corresponding to each time value.</param>
    /// <param name="weightStrategy">The weight strategy determining observation weights. Required.</param>
    /// <param name="useRobustFitting">
    /// If true, uses the robust differential evolution optimizer; otherwise, a single Nelder-Mead start.
    /// Default is true.
    /// </param>
    /// <returns>
    /// Tuple containing the fitted <see cref="TransientHyperbolicDecline"/> model and
    /// statistics about the fit quality.
    /// </returns>
    public static (TransientHyperbolicDecline Model, FitResult Result) FitWithWeights(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IWeightStrategy weightStrategy,
        bool useRobustFitting = true)
    {
        ArgumentNullException.ThrowIfNull(weightStrategy);

        // Weights come from the strategy inside the builder, so none are checked here.
        ObservedDataValidator.ValidateInputs(time, rate, null);

        // Calculate smart initial guesses and bounds
        GetInitialGuessAndBounds(time, rate, out var init, out var lower, out var upper);

        // Configure fitter with the provided weight strategy
        var penalty = CreateBiGreaterThanBfPenalty();

        var startModel = new TransientHyperbolicDecline(qi: init[0], di: init[1], bi: init[2], bf: init[3], telf: init[4]);

        FitResult result;

        if (useRobustFitting)
        {
            // Use robust fitting with DE optimizer + THM initial guess
            var robustBuilder = new FitterBuilder()
                .WithDifferentialEvolution(PopulationSize, MaxGenerations, RandomSeed, 100)
                .WithSse()
                .WithBounds(lower, upper)
                .WithPenalty(penalty)
                .WithInitialGuess(new ThmInitialGuess(2.0, 0.5))
                .WithValidator(new RSquaredValidator(DefaultMinRSquared))
                .WithFallback(new PerturbedRetry(DefaultMaxAttempts, 0.3, RandomSeed))
                .WithWeights(weightStrategy);

            result = robustBuilder.FitWithResult(
                startModel,
                time,
                rate);
        }
        else
        {
            // Use fast fitting with Nelder-Mead optimizer
            var fastBuilder = new FitterBuilder()
                .WithNelderMead(StartEvaluations, 1e-8)
                .WithSse()
                .WithBounds(lower, upper)
                .WithPenalty(penalty)
                .WithWeights(weightStrategy);

            result = fastBuilder.FitWithResult(
                startModel,
                time,
                rate,
                initial: init);
        }

        // Convert result to TransientHyperbolicDecline
        return (CreateModelFromResult(result.Parameters), result);
    }
}
