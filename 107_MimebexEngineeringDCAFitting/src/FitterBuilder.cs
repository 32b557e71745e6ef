using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Engineering.DCA.Fitting.AnomalyDetection;
using Mimebex.Engineering.DCA.Fitting.Fallback;
using Mimebex.Engineering.DCA.Fitting.InitialGuess;
using Mimebex.Engineering.DCA.Fitting.Objectives;
using Mimebex.Engineering.DCA.Fitting.Optimizers;
using Mimebex.Engineering.DCA.Fitting.Penalties;
using Mimebex.Engineering.DCA.Fitting.Utils;
using Mimebex.Engineering.DCA.Fitting.Validators;
using Mimebex.Engineering.DCA.Fitting.Weights;
using Mimebex.Numerics.Optimization;

namespace Mimebex.Engineering.DCA.Fitting;

/// <summary>
/// Fluent builder for creating curve fitters.
/// </summary>
public class FitterBuilder
{
    private IOptimizer _optimizer;
    private IObjectiveFunction _objective;
    private IPenaltyFunction _penalty;
    private WeightSetup? _weights;
    private IInitialGuessStrategy? _initialGuessStrategy;
    private IFitValidator _validator;
    private IFallbackStrategy _fallback;
    private double[]? _lowerBounds;
    private double[]? _upperBounds;

    /// <summary>
    /// Initializes a new instance of the <see cref="FitterBuilder"/> class.
    /// </summary>
    public FitterBuilder()
    {
        // Sensible defaults
        _optimizer = new NelderMeadOptimizer();
        // The default objective, penalty, validator and fallback let a builder fit once bounds and
        // an initial guess are supplied. With these defaults the first result is always accepted
        // and never retried.
        _objective = new LogSseObjective();
        _penalty = NoPenalty.Instance;
        _validator = AlwaysAcceptValidator.Instance;
        _fallback = NoFallback.Instance;
    }

    #region Optimizer Configuration

    /// <summary>
    /// Configures the fitter to use a custom optimizer.
    /// </summary>
    /// <param name="optimizer">The optimizer to use.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithOptimizer(IOptimizer optimizer)
    {
        _optimizer = optimizer ?? throw new ArgumentNullException(nameof(optimizer));
        return this;
    }

    /// <summary>
    /// Configures the fitter to use Nelder-Mead optimization.
    /// </summary>
    /// <param name="maxIterations">Maximum iterations.</param>
    /// <param name="tolerance">Convergence tolerance.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithNelderMead(int maxIterations = 1000, double tolerance = 1e-8)
    {
        // A cap set through CapNelderMeadEvaluations is read here, when the optimizer is
        // configured, so it affects only builders configured inside the scope. For example, a cap
        // of 200 with maxIterations 1000 gives 200, and with maxIterations 100 gives 100.
        _optimizer = new NelderMeadOptimizer
        {
            MaxIterations = Math.Min(maxIterations, NelderMeadCap.Value ?? maxIterations),
            ConvergenceTolerance = tolerance
        };
        return this;
    }

    // Caps the Nelder-Mead evaluation budget for the current asynchronous flow
    // until the returned scope is disposed.
    private static readonly AsyncLocal<int?> NelderMeadCap = new();

    /// <summary>
    /// The outer value is saved so that nested scopes restore it on dispose. Because the cap lives
    /// in an AsyncLocal, a concurrent flow does not see another flow's cap.
    /// </summary>
    internal static IDisposable CapNelderMeadEvaluations(int maxEvaluations)
    {
        var previous = NelderMeadCap.Value;
        NelderMeadCap.Value = maxEvaluations;
        return new NelderMeadCapScope(previous);
    }

    private sealed class NelderMeadCapScope(int? previous) : IDisposable
    {
        /// <summary>
        /// Restores the value that was in force before the scope, not null, so disposing an inner
        /// scope leaves the outer cap active.
        /// </summary>
        public void Dispose() => NelderMeadCap.Value = previous;
    }

    /// <summary>
    /// Configures the fitter to use differential evolution optimization.
    /// </summary>
    /// <param name="populationSize">Population size.</param>
    /// <param name="maxGenerations">Maximum generations.</param>
    /// <param name="seed">Random seed for reproducibility.</param>
    /// <param name="stagnationLimit">Generations without improvement before early stop.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithDifferentialEvolution(
        int populationSize = 50,
        int maxGenerations = 500,
        int? seed = null,
        int stagnationLimit = 50)
    {
        _optimizer = new DifferentialEvolutionOptimizer(seed)
        {
            PopulationSize = populationSize,
            MaxGenerations = maxGenerations,
            StagnationLimit = stagnationLimit
        };
        return this;
    }

    #endregion

    #region Objective Configuration

    /// <summary>
    /// Configures the fitter to use a custom objective function.
    /// </summary>
    /// <param name="objective">The objective function.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithObjective(IObjectiveFunction objective)
    {
        _objective = objective ?? throw new ArgumentNullException(nameof(objective));
        return this;
    }

    /// <summary>
    /// Configures the fitter to use sum of squared errors objective.
    /// </summary>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithSse()
    {
        _objective = new SseObjective();
        return this;
    }

    /// <summary>
    /// Configures the fitter to use log sum of squared errors objective.
    /// </summary>
    /// <param name="epsilon">Small constant for numerical stability.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithLogSse(double epsilon = 1e-9)
    {
        _objective = new LogSseObjective { Epsilon = epsilon };
        return this;
    }

    /// <summary>
    /// Configures the fitter to use Huber robust objective.
    /// </summary>
    /// <param name="delta">Huber delta threshold.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithHuber(double delta = 1.0)
    {
        _objective = new HuberObjective { Delta = delta };
        return this;
    }

    #endregion

    #region Bounds Configuration

    /// <summary>
    /// Sets explicit parameter bounds.
    /// </summary>
    /// <param name="lower">Lower bounds.</param>
    /// <param name="upper">Upper bounds.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithBounds(double[] lower, double[] upper)
    {
        // The arrays are kept as given, without a copy, so later changes by the caller affect
        // later fits. Their lengths are not checked against each other here.
        _lowerBounds = lower ?? throw new ArgumentNullException(nameof(lower));
        _upperBounds = upper ?? throw new ArgumentNullException(nameof(upper));
        return this;
    }

    /// <summary>
    /// Configures relational penalty for parameter feasibility.
    /// </summary>
    /// <param name="penalty">The penalty function.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithPenalty(IPenaltyFunction penalty)
    {
        _penalty = penalty ?? throw new ArgumentNullException(nameof(penalty));
        return this;
    }

    /// <summary>
    /// Configures relational penalty using a lambda.
    /// </summary>
    /// <param name="penaltyFunc">Function that returns penalty.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithPenalty(Func<double[], double> penaltyFunc)
    {
        // Replaces any earlier penalty. The penalty is added to the objective on every evaluation.
        _penalty = new RelationalPenalty(penaltyFunc);
        return this;
    }

    #endregion

    #region Weighting Configuration

    /// <summary>
    /// Configures the fitter to use a custom weight strategy.
    /// </summary>
    /// <param name="weightStrategy">The weight strategy.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithWeights(IWeightStrategy weightStrategy)
    {
        // Replaces any earlier strategy, as the emphasis and inverse-rate methods do, so the last
        // call wins. Reweighting limits set earlier are kept.
        Weights.Strategy = weightStrategy ?? throw new ArgumentNullException(nameof(weightStrategy));
        return this;
    }

    /// <summary>
    /// Configures the fitter to refit against the data's own statistical
    /// model instead of the plain unweighted least squares.
    /// </summary>
    /// <param name="maxPasses">
    /// The maximum number of fitting passes, counting the initial pass.
    /// </param>
    /// <param name="weightTolerance">
    /// A refit stops once it moves a weight by less than this amount. The stop
    /// is decided on the weights rather than the fitted parameters, because the
    /// hyperbolic model is flat enough that its parameters keep drifting long
    /// after the weights - and with them the cumulative production - have settled.
    /// </param>
    public FitterBuilder WithReweighting(int maxPasses = 10, double weightTolerance = 1e-6)
    {
        // A value of 1 allows a single fit with no refit.
        ArgumentOutOfRangeException.ThrowIfLessThan(maxPasses, 1);

        // Written as a negated comparison so that NaN is rejected along with negative values.
        if (!(weightTolerance >= 0))
        {
            throw new ArgumentOutOfRangeException(nameof(weightTolerance), weightTolerance,
                "The tolerance must not be negative.");
        }

        // These values only record the limits. Reweighting runs only when the configured strategy
        // reports RequiresPredictions.
        Weights.MaxPasses = maxPasses;
        Weights.Tolerance = weightTolerance;
        return this;
    }

    /// <summary>
    /// Configures early-time emphasis weighting.
    /// </summary>
    /// <param name="decayRate">Rate of decay.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithEarlyTimeEmphasis(double decayRate = 2.0)
    {
        Weights.Strategy = new EarlyTimeEmphasis(decayRate);
        return this;
    }

    /// <summary>
    /// Configures late-time emphasis weighting.
    /// </summary>
    /// <param name="growthRate">Rate of growth.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithLateTimeEmphasis(double growthRate = 2.0)
    {
        Weights.Strategy = new LateTimeEmphasis(growthRate);
        return this;
    }

    /// <summary>
    /// Configures inverse rate weighting - weights inversely proportional to
    /// rate magnitude so low-rate (late-time) points are emphasized.
    /// </summary>
    /// <param name="epsilon">Small constant for numerical stability.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithInverseRateWeights(double epsilon = 1e-9)
    {
        Weights.Strategy = new InverseRateWeights(epsilon);
        return this;
    }

    #endregion

    #region Initial Guess Configuration

    /// <summary>
    /// Configures the initial guess strategy.
    /// </summary>
    /// <param name="guessStrategy">The initial guess strategy.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithInitialGuess(IInitialGuessStrategy guessStrategy)
    {
        _initialGuessStrategy = guessStrategy ?? throw new ArgumentNullException(nameof(guessStrategy));
        return this;
    }

    #endregion

    #region Validation & Fallback Configuration

    /// <summary>
    /// Configures validation for fit results.
    /// </summary>
    /// <param name="validator">The validator.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithValidator(IFitValidator validator)
    {
        _validator = validator ?? throw new ArgumentNullException(nameof(validator));
        return this;
    }

    /// <summary>
    /// Configures R² threshold validation.
    /// </summary>
    /// <param name="minRSquared">Minimum acceptable R² value.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithRSquaredThreshold(double minRSquared = 0.9)
    {
        _validator = new RSquaredValidator(minRSquared);
        return this;
    }

    /// <summary>
    /// Configures fallback strategy.
    /// </summary>
    /// <param name="fallback">The fallback strategy.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithFallback(IFallbackStrategy fallback)
    {
        _fallback = fallback ?? throw new ArgumentNullException(nameof(fallback));
        return this;
    }

    /// <summary>
    /// Configures perturbed retry fallback.
    /// </summary>
    /// <param name="maxAttempts">Maximum retry attempts.</param>
    /// <param name="perturbationMagnitude">Perturbation size.</param>
    /// <returns>The builder for chaining.</returns>
    public FitterBuilder WithPerturbedRetry(int maxAttempts = 3, double perturbationMagnitude = 0.2)
    {
        _fallback = new PerturbedRetry(maxAttempts, perturbationMagnitude);
        return this;
    }

    #endregion

    #region Build Methods

    /// <summary>
    /// Executes the fit and returns the resulting parameters.
    /// </summary>
    /// <param name="model">The decline model to fit.</param>
    /// <param name="times">Observation times.</param>
    /// <param name="rates">Observed rates.</param>
    /// <param name="initial">Optional initial parameter guess.</param>
    /// <param name="weights">Optional observation weights.</param>
    /// <returns>The fitted parameter array.</returns>
    public double[] Fit(
        DeclineModelBase model,
        IReadOnlyList<double> times,
        IReadOnlyList<double> rates,
        double[]? initial,
        IReadOnlyList<double>? weights = null)
    {
        // The parameters are returned whether or not the validator accepted them. FitWithResult
        // reports the rejection.
        return FitCore(model, times, rates, initial, weights).Parameters;
    }

    /// <summary>
    /// Executes the fit and returns a detailed result.
    /// </summary>
    /// <param name="model">The decline model to fit.</param>
    /// <param name="times">Observation times.</param>
    /// <param name="rates">Observed rates.</param>
    /// <param name="initial">Optional initial parameter guess.</param>
    /// <param name="weights">Optional observation weights.</param>
    /// <returns>The fit result with diagnostics.</returns>
    public FitResult FitWithResult(
        DeclineModelBase model,
        IReadOnlyList<double> times,
        IReadOnlyList<double> rates,
        double[]? initial = null,
        IReadOnlyList<double>? weights = null)
    {
        // The weights passed back are the supplied ones, or the converged ones when reweighting
        // ran.
        var result = FitCoreWeighted(model, times, rates, initial, weights, out var usedWeights);

        // The statistics belong to the weighting that produced the parameters,
        // which under reweighting is not the one that was asked for.
        return result with { Statistics = ComputeStatistics(model, times, rates, usedWeights) };
    }

    /// <summary>
    /// Core fitting logic shared between Fit and FitWithResult.
    /// Includes retry loop with fallback strategy.
    /// </summary>
    internal FitResult FitCore(
        DeclineModelBase model,
        IReadOnlyList<double> times,
        IReadOnlyList<double> rates,
        double[]? initial = null,
        IReadOnlyList<double>? weights = null)
    {
        return FitCoreWeighted(model, times, rates, initial, weights, out _);
    }

    /// <summary>
    /// The fit itself. <paramref name="usedWeights"/> carries back the weights
    /// the accepted parameters were fitted against - with reweighting off they
    /// are the weights handed in, and with it on they are the converged ones,
    /// which the result must be reported against rather than the ones supplied.
    /// </summary>
    private FitResult FitCoreWeighted(
        DeclineModelBase model,
        IReadOnlyList<double> times,
        IReadOnlyList<double> rates,
        double[]? initial,
        IReadOnlyList<double>? weights,
        out IReadOnlyList<double>? usedWeights)
    {
        // Bounds are required by both the initial-guess strategy and the optimizer, so they are
        // checked before either is used.
        if (_lowerBounds == null || _upperBounds == null)
        {
            throw new InvalidOperationException("Bounds must be set before fitting. Call WithBounds().");
        }

        // An explicit initial guess takes precedence over the configured strategy.
        var currentGuess = initial
            ?? _initialGuessStrategy?.ComputeInitialGuess(times, rates, _lowerBounds, _upperBounds)
            ?? throw new InvalidOperationException("Initial guess must be provided or set via WithInitialGuess().");

        IReadOnlyList<double>? currentWeights;
        double[]? fitted = null;
        bool? weightsConverged = null;

        // Reweighting runs only when the caller supplies no weights and the strategy needs
        // predictions. Weights the caller passes always win.
        if (weights == null && _weights?.Strategy is { RequiresPredictions: true } headlineWeighting)
        {
            (fitted, currentWeights, var converged) = Reweight(headlineWeighting, model, times, rates, currentGuess);
            weightsConverged = converged;
        }
        else
        {
            // A strategy that does not need predictions is evaluated once, before the fit. With no
            // strategy configured, the weights stay null.
            currentWeights = weights ?? _weights?.Strategy?.ComputeWeights(times, rates);
        }

        // When the fit reweighted, the parameters belong to the converged weights.
        usedWeights = fitted == null ? weights : currentWeights;

        var result = currentGuess;
        int attempt = 0;
        string? rejectionReason = null;

        while (true)
        {
            attempt++;

            // A reweighting pass already left the optimum in the model.
            result = fitted ?? RunOptimization(model, times, rates, currentGuess, currentWeights!);
            // The reweighted optimum is used only on the first attempt. Retries optimize afresh
            // from the fallback's guess, against the converged weights.
            fitted = null;

            // Each cost evaluation overwrites model.Parameters. They are set again here so that
            // the validator and R² see the result rather than the last point evaluated.
            model.Parameters = result;

            if (_validator.IsAcceptable(model, times, rates, _lowerBounds, _upperBounds))
            {
                // R² is computed without weights, so it does not depend on the weighting used.
                var r2 = FitResult.ComputeRSquared(model, times, rates);
                var acceptedResult = FitResult.Success(result, r2, attempt);

                // WeightsConverged is set only when reweighting ran.
                if (weightsConverged.HasValue)
                {
                    return acceptedResult with { WeightsConverged = weightsConverged };
                }

                return acceptedResult;
            }

            // The reason is taken after each rejection, so the final rejected result carries the
            // reason from the last attempt.
            rejectionReason = _validator.GetRejectionReason(model, times, rates, _lowerBounds, _upperBounds);

            if (!_fallback.ShouldRetry(attempt, rejectionReason))
            {
                break;
            }

            // The fallback receives both the previous starting guess and the parameters that were
            // rejected.
            currentGuess = _fallback.GetAlternativeGuess(
                currentGuess, result, _lowerBounds, _upperBounds, attempt);
        }

        // The rejected result carries the last attempt's parameters, and the model is left holding
        // them.
        var rejectedResult = FitResult.Rejected(
            result,
            FitResult.ComputeRSquared(model, times, rates),
            rejectionReason ?? "Unknown",
            attempt);

        if (weightsConverged.HasValue)
        {
            return rejectedResult with { WeightsConverged = weightsConverged };
        }

        return rejectedResult;
    }

    /// <summary>
    /// Created lazily, so _weights stays null until a weighting method is called. The null checks
    /// elsewhere rely on this to mean "no weighting configured".
    /// </summary>
    private WeightSetup Weights => _weights ??= new WeightSetup();

    /// <summary>
    /// Ties the fitted parameters to a weighting that follows them, entered into
    /// the fit rather than computed after it.
    /// </summary>
    /// <returns>
    /// The fitted parameters, the converged weights, and whether the weights -
    /// rather than the pass limit - are what stopped the loop.
    /// </returns>
    private (double[] Fitted, double[] Weights, bool Converged) Reweight(
        IWeightStrategy strategy,
        DeclineModelBase model,
        IReadOnlyList<double> times,
        IReadOnlyList<double> rates,
        double[] initial)
    {
        // The first pass gets weights computed without predictions. For the residual-based
        // strategies these are all 1.0, so the first pass is unweighted.
        var reweights = strategy.ComputeWeights(times, rates, predicted: null);
        // One prediction buffer is overwritten on every pass.
        var predicted = new double[times.Count];
        var start = initial;

        int pass = 1;

        while (true)
        {
            // Each pass starts from the previous pass's optimum.
            var fitted = RunOptimization(model, times, rates, start, reweights);

            model.Parameters = fitted;

            for (int i = 0; i < times.Count; i++)
            {
                predicted[i] = model.Rate(times[i]);
            }

            var revised = strategy.ComputeWeights(times, rates, predicted);

            // The shift is the largest change in any single weight. For example, weights {1, 0.1}
            // revised to {1, 0.12} give a shift of 0.02.
            double shift = 0;
            for (int i = 0; i < reweights.Length; i++)
            {
                shift = Math.Max(shift, Math.Abs(revised[i] - reweights[i]));
            }

            if (shift <= _weights!.Tolerance)
            {
                // Returns the weights this pass was fitted against, not the revised ones, so the
                // parameters and weights match.
                return (fitted, reweights, true);
            }

            // MaxPasses counts fits, so with the default of 10 at most ten optimizations run.
            // Reweight is called only when a strategy is set, so _weights is non-null here.
            if (pass >= _weights.MaxPasses)
            {
                return (fitted, reweights, false);
            }

            reweights = revised;
            start = fitted;
            pass++;
        }
    }

    /// <summary>
    /// Produces goodness-of-fit statistics for an accepted result.
    /// </summary>
    /// <remarks>
    /// Statistics are derived diagnostics, not part of the fit - a model whose
    /// calculator cannot be evaluated should not fail a fit that otherwise
    /// succeeded. Reported against the configured objective and bounds that
    /// drove the optimization, and against the <i>fitted</i> weighting rather
    /// than the one supplied.
    /// </remarks>
    internal FitStatistics? ComputeStatistics(
        DeclineModelBase model,
        IReadOnlyList<double> times,
        IReadOnlyList<double> rates,
        IReadOnlyList<double>? weights)
    {
        if (_lowerBounds == null || _upperBounds == null)
        {
            return null;
        }

        try
        {
            // When no weights are passed, the strategy's weights are recomputed without
            // predictions.
            var statisticsWeights = weights ?? _weights?.Strategy?.ComputeWeights(times, rates);

            return FitStatisticsCalculator.Compute(
                model, times, rates, statisticsWeights, _objective, _lowerBounds, _upperBounds);
        }
        catch (Exception ex) when (ex is ArgumentException or ArithmeticException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Objectives that evaluate the model without retaining its predictions.
    /// </summary>
    /// <remarks>
    /// For these the rate buffer is safe to share across evaluations - each one
    /// finishes with it before returning - so the optimizer's evaluations reuse
    /// a single buffer instead of allocating one apiece.
    ///
    /// An objective that keeps its inputs must not be routed this way, so the
    /// list of safe types is explicit rather than inferred.
    /// </remarks>
    private static bool ReadsWithoutKeeping(IObjectiveFunction objective) => objective.GetType() is
        { } type &&
        (type == typeof(LogSseObjective) || type == typeof(SseObjective) || type == typeof(HuberObjective));

    /// <summary>
    /// Minimizes the configured objective plus penalty over the data, starting
    /// from the given parameters.
    /// </summary>
    private double[] RunOptimization(
        DeclineModelBase model,
        IReadOnlyList<double> times,
        IReadOnlyList<double> rates,
        double[] initial,
        IReadOnlyList<double> weights)
    {
        // One shared buffer per optimization run, reused by every evaluation in that run.
        var sharedRates = ReadsWithoutKeeping(_objective) ? new double[times.Count] : null;

        double CostFunction(double[] parameters)
        {
            // Every evaluation mutates the model, which is why callers reset model.Parameters
            // after optimizing.
            model.Parameters = parameters;

            IReadOnlyList<double> modelRates;
            if (sharedRates != null)
            {
                for (int i = 0; i < times.Count; i++)
                {
                    sharedRates[i] = model.Rate(times[i]);
                }
                modelRates = sharedRates;
            }
            else
            {
                // An objective that may keep its inputs gets a fresh buffer per evaluation.
                var buffer = new List<double>(times.Count);
                for (int i = 0; i < times.Count; i++)
                {
                    buffer.Add(model.Rate(times[i]));
                }
                modelRates = buffer;
            }

            double cost = _objective.Compute(rates, modelRates, weights);

            double penalty = _penalty.Compute(parameters);

            // With NoPenalty this is the objective alone.
            return cost + penalty;
        }

        try
        {
            return _optimizer.Minimize(CostFunction, initial, _lowerBounds!, _upperBounds!);
        }
        catch (MinimizerException thrown) when (thrown.Result is { Converged: false })
        {
            // Raise the diagnostic from the configured optimizer, not from the
            // Nelder-Mead type: a differential-evolution fit that failed to
            // converge should not name its evaluation cap.
            var maxIterations = (_optimizer as NelderMeadOptimizer)?.MaxIterations ?? thrown.Result.Evaluations;

            // The original exception is kept as the inner exception, because IsNonConvergence
            // recognises non-convergence through it.
            throw new ArgumentException(
                $"The {model.GetType().Name} fit did not converge within {maxIterations} objective evaluations.",
                thrown);
        }
    }

    /// <summary>
    /// Whether a fit failure says the solver ran out of iterations rather than
    /// that the data or the solver's configuration is wrong.
    /// </summary>
    internal static bool IsNonConvergence(ArgumentException exception) =>
        exception.InnerException is MinimizerException { Result: { Converged: false } };

    #endregion

    #region Presets

    /// <summary>
    /// Creates a fitter configured for simple models (2-3 parameters).
    /// </summary>
    /// <returns>A new builder configured for simple models.</returns>
    public static FitterBuilder ForSimpleModel()
    {
        // Presets set no bounds, so WithBounds is still required before fitting.
        return new FitterBuilder()
            .WithNelderMead(1000, 1e-8)
            .WithLogSse(1e-9);
    }

    /// <summary>
    /// Creates a fitter configured for complex models (EUR exhaustion).
    /// </summary>
    /// <returns>A new builder configured for complex models.</returns>
    public static FitterBuilder ForComplexModel()
    {
        return new FitterBuilder()
            .WithDifferentialEvolution(50, 500)
            .WithLogSse(1e-9);
    }

    /// <summary>
    /// Creates a fitter with safeguards for difficult datasets.
    /// </summary>
    /// <param name="minRSquared">Minimum R² threshold.</param>
    /// <param name="maxAttempts">Maximum retry attempts.</param>
    /// <returns>A new builder configured for robust fitting.</returns>
    public static FitterBuilder ForRobustFitting(double minRSquared = 0.9, int maxAttempts = 3)
    {
        // A fit with R² below minRSquared is rejected and handed to the perturbed-retry fallback.
        return new FitterBuilder()
            .WithNelderMead(1000, 1e-8)
            .WithLogSse(1e-9)
            .WithValidator(new RSquaredValidator(minRSquared))
            .WithFallback(new PerturbedRetry(maxAttempts, 0.2));
    }

    #endregion

    /// <summary>
    /// The configured weighting and its reweighting limits.
    /// </summary>
    private sealed class WeightSetup
    {
        public IWeightStrategy? Strategy;
        /// <summary>
        /// These defaults match the WithReweighting defaults, so configuring a strategy alone still
        /// gets limits.
        /// </summary>
        public int MaxPasses = 10;
        public double Tolerance = 1e-6;
    }
}
