namespace Mimebex.Engineering.DCA.Fitting.Fitters;

using DeclineModels;
using InitialGuess;
using Utils;

/// <summary>
/// High-level static API for fitting Arps hyperbolic model.
/// </summary>
public static class ArpsHyperbolicFitter
{
    /// <summary>
    /// Gets the lower bound for Di.
    /// </summary>
    public static double DiMin { get; } = 0.0;

    /// <summary>
    /// Gets the upper bound for Di.
    /// </summary>
    public static double DiMax { get; } = 1.0;

    /// <summary>
    /// Gets the lower bound for b (hyperbolic only).
    /// </summary>
    public static double BMin { get; } = 0.0;

    /// <summary>
    /// Gets the upper bound for b (hyperbolic only).
    /// </summary>
    public static double BMax { get; } = 2.0;

    /// <summary>
    /// Gets whether to use log error (LSE) - default true.
    /// Log error is stable for all values including small rates.
    /// </summary>
    public static bool UseLogError { get; } = true;

    /// <summary>
    /// Gets the bounds for the given rate data.
    /// </summary>
    /// <param name="rate">The production rates.</param>
    /// <param name="lower">Receives the lower bound array.</param>
    /// <param name="upper">Receives the upper bound array.</param>
    private static void GetBounds(IReadOnlyList<double> rate, out double[] lower, out double[] upper)
    {
        // qi ranges from the lowest observed rate to twice the highest. For example, rates 50 to
        // 400 give [50, 800]. Di is limited to [0, 1] and b to [0, 2].
        lower = [rate.Min(), DiMin, BMin];
        upper = [2.0 * rate.Max(), DiMax, BMax];
    }

    /// <summary>
    /// Creates a <see cref="FitterBuilder"/> configured with the optimizer and objective
    /// once-step flags.
    /// </summary>
    /// <returns>A configured <see cref="FitterBuilder"/>.</returns>
    private static FitterBuilder CreateBuilder()
    {
        var builder = new FitterBuilder()
            .WithNelderMead(maxIterations: 1000, tolerance: 1e-8);

        // UseLogError is get-only and initialised to true, so the log objective is the one used.
        return UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();
    }

    /// <summary>
    /// Fits an Arps hyperbolic model to time and rate data.
    /// </summary>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <returns>A fitted <see cref="ArpsHyperbolicDecline"/> model.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    public static ArpsHyperbolicDecline Fit(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights);
        // The solved parameters are read in the order qi, Di, b, the same as the bounds.
        return new ArpsHyperbolicDecline(result.Parameters[0], result.Parameters[1], result.Parameters[2]);
    }

    /// <summary>
    /// Fits and returns both model and fit statistics.
    /// </summary>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <returns>A tuple containing the fitted model and the supporting fit diagnostics.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    public static (ArpsHyperbolicDecline Model, FitResult Result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights, withStatistics: true);
        return (new ArpsHyperbolicDecline(result.Parameters[0], result.Parameters[1], result.Parameters[2]), result);
    }

    /// <summary>
    /// The shared fit body behind <see cref="Fit"/> and <see cref="FitWithResult"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <paramref name="withStatistics"/> toggles the whole-result statistics, computed once by the
    /// fitter.
    /// </para>
    /// </remarks>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <param name="withStatistics">True to include the regression statistics and the information criteria.</param>
    /// <returns>The fitted parameters bundled with diagnostics.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    private static FitResult FitCore(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<double>? weights, bool withStatistics = false)
    {
        // This must run before GetBounds, whose Min and Max would otherwise throw on empty rates.
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out double[] lower, out double[] upper);

        // The strategy derives the start from the rate data itself.
        var initialGuess = new ArpsInitialGuess(defaultDi: 0.1, defaultB: 0.5);

        // The model is never evaluated except through its solved parameter array, which
        // the strategy overwrites, so the construction values below are placeholders.
        var model = new ArpsHyperbolicDecline(lower[0], lower[1], lower[2]);

        // The same bounds arrays are given to the strategy and to the search, so the start and the
        // search agree on their limits.
        var builder = CreateBuilder()
            .WithBounds(lower, upper)
            .WithInitialGuess(initialGuess);

        // withStatistics only chooses how much is reported. The search is the same in both
        // branches.
        return withStatistics
            ? builder.FitWithResult(model, time, rate, weights: weights)
            : builder.FitCore(model, time, rate, weights: weights);
    }

    /// <summary>
    /// Fits an Arps exponential model (b = 0, hyperbolic with b fixed at zero) to time and rate data.
    /// </summary>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <returns>A fitted <see cref="ArpsExponentialDecline"/> model.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    public static ArpsExponentialDecline FitExponential(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<double>? weights = null)
    {
        var result = FitExponentialCore(time, rate, weights);
        // The search still runs over three parameters. Only qi and Di are taken, because b was
        // held at zero.
        return new ArpsExponentialDecline(result.Parameters[0], result.Parameters[1]);
    }

    /// <summary>
    /// Fits and returns both model and fit statistics with b fixed at zero.
    /// </summary>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <returns>A tuple containing the fitted exponential model and the supporting fit diagnostics.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    public static (ArpsExponentialDecline Model, FitResult Result) FitExponentialWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitExponentialCore(time, rate, weights, withStatistics: true);
        // The result still carries all three solved parameters, with b at zero.
        return (new ArpsExponentialDecline(result.Parameters[0], result.Parameters[1]), result);
    }

    /// <summary>
    /// The shared fit body behind <see cref="FitExponential"/> and <see cref="FitExponentialWithResult"/>, with b pinned at zero.
    /// </summary>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <param name="withStatistics">True to include the regression statistics and the information criteria.</param>
    /// <returns>The fitted parameters bundled with diagnostics.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    private static FitResult FitExponentialCore(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<double>? weights, bool withStatistics = false)
    {
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out double[] lower, out double[] upper);
        // Setting equal lower and upper bounds holds b at zero through the search. The strategy's
        // default b of 0 matches, so the start already lies inside the bounds.
        lower[2] = 0.0;
        // Both entries must change together. Leaving upper at BMax would let b move away from
        // zero.
        upper[2] = 0.0;

        // The strategy derives the start from the rate data itself.
        var initialGuess = new ArpsInitialGuess(defaultDi: 0.1, defaultB: 0.0);

        // The model is never evaluated except through its solved parameter array, which
        // the strategy overwrites, so the construction values below are placeholders.
        var model = new ArpsHyperbolicDecline(lower[0], lower[1], 0.0);

        // The bounds passed here are the ones with b pinned, not those from GetBounds unchanged.
        var builder = CreateBuilder()
            .WithBounds(lower, upper)
            .WithInitialGuess(initialGuess);

        // withStatistics only chooses how much is reported. The search is the same in both
        // branches.
        return withStatistics
            ? builder.FitWithResult(model, time, rate, weights: weights)
            : builder.FitCore(model, time, rate, weights: weights);
    }

    /// <summary>
    /// Fits an Arps harmonic model (b = 1, hyperbolic with b fixed at one) to time and rate data.
    /// </summary>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <returns>A fitted <see cref="ArpsHarmonicDecline"/> model.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    public static ArpsHarmonicDecline FitHarmonic(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<double>? weights = null)
    {
        var result = FitHarmonicCore(time, rate, weights);
        // The search still runs over three parameters. Only qi and Di are taken, because b was
        // held at one.
        return new ArpsHarmonicDecline(result.Parameters[0], result.Parameters[1]);
    }

    /// <summary>
    /// Fits and returns both model and fit statistics with b fixed at one.
    /// </summary>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <returns>A tuple containing the fitted harmonic model and the supporting fit diagnostics.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    public static (ArpsHarmonicDecline Model, FitResult Result) FitHarmonicWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitHarmonicCore(time, rate, weights, withStatistics: true);
        // The result still carries all three solved parameters, with b at one.
        return (new ArpsHarmonicDecline(result.Parameters[0], result.Parameters[1]), result);
    }

    /// <summary>
    /// The shared fit body behind <see cref="FitHarmonic"/> and <see cref="FitHarmonicWithResult"/>, with b pinned at one.
    /// </summary>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <param name="withStatistics">True to include the regression statistics and the information criteria.</param>
    /// <returns>The fitted parameters bundled with diagnostics.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    private static FitResult FitHarmonicCore(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<double>? weights, bool withStatistics = false)
    {
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out double[] lower, out double[] upper);
        // Setting equal lower and upper bounds holds b at one through the search. The strategy's
        // default b of 1 matches.
        lower[2] = 1.0;
        // Both entries must change together. Leaving upper at BMax would let b drift above one.
        upper[2] = 1.0;

        // The strategy derives the start from the rate data itself.
        var initialGuess = new ArpsInitialGuess(defaultDi: 0.1, defaultB: 1.0);

        // The model is never evaluated except through its solved parameter array, which
        // the strategy overwrites, so the construction values below are placeholders.
        var model = new ArpsHyperbolicDecline(lower[0], lower[1], 1.0);

        var builder = CreateBuilder()
            .WithBounds(lower, upper)
            .WithInitialGuess(initialGuess);

        // withStatistics only chooses how much is reported. The search is the same in both
        // branches.
        return withStatistics
            ? builder.FitWithResult(model, time, rate, weights: weights)
            : builder.FitCore(model, time, rate, weights: weights);
    }
}
