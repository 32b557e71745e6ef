namespace Mimebex.Engineering.DCA.Fitting.Fitters;

using DeclineModels;
using InitialGuess;
using Utils;

/// <summary>
/// High-level static API for fitting Ansah/Knowles/Buba model.
/// </summary>
public static class AnsahKnowlesBubaFitter
{
    /// <summary>
    /// Gets the lower bound for the alpha-tilde shape.
    /// </summary>
    public static double AlphaMin { get; } = 0.0;

    /// <summary>
    /// Gets the upper bound for the alpha-tilde shape.
    /// </summary>
    public static double AlphaMax { get; } = 2.0;

    /// <summary>
    /// Gets the lower bound for the beta-of-j-tilde exponent.
    /// </summary>
    public static double BetaMin { get; } = 0.0;

    /// <summary>
    /// Gets the upper bound for the beta-of-j-tilde exponent.
    /// </summary>
    public static double BetaMax { get; } = 1.0;

    /// <summary>
    /// Gets whether to use log error (LSE) - default true.
    /// Log error is stable for all values including small rates.
    /// </summary>
    public static bool UseLogError { get; } = true;

    /// <summary>
    /// Gets the bounds for the given rate data.
    /// </summary>
    /// <param name="rate">The rate data used to derive the lower and upper bounds.</param>
    /// <param name="lower">Receives the lower bound array.</param>
    /// <param name="upper">Receives the upper bound array.</param>
    private static void GetBounds(IReadOnlyList<double> rate, out double[] lower, out double[] upper)
    {
        // Min and Max throw on an empty list, which is why FitCore validates the data before
        // calling this.
        double minRate = rate.Min();
        double maxRate = rate.Max();
        lower = [minRate, AlphaMin, BetaMin];
        // For example, rates from 50 to 400 give a first-parameter range of [50, 800]. The factor
        // of 2 leaves room above the observed peak.
        upper = [2.0 * maxRate, AlphaMax, BetaMax];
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
    /// Fits an Ansah/Knowles/Buba model to time and rate data.
    /// </summary>
    /// <param name="time">Elapsed time values from the start of production.</param>
    /// <param name="rate">Production rates corresponding to each time value.</param>
    /// <param name="weights">Optional per-observation weights, null for an unweighted fit.</param>
    /// <returns>A fitted <see cref="AnsahKnowlesBubaDecline"/> model.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when inputs are inconsistent or too short.</exception>
    public static AnsahKnowlesBubaDecline Fit(IReadOnlyList<double> time, IReadOnlyList<double> rate, IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights);
        // The solved parameters are read in the same order as the bounds.
        return new AnsahKnowlesBubaDecline(result.Parameters[0], result.Parameters[1], result.Parameters[2]);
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
    public static (AnsahKnowlesBubaDecline Model, FitResult Result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights, withStatistics: true);
        return (new AnsahKnowlesBubaDecline(result.Parameters[0], result.Parameters[1], result.Parameters[2]), result);
    }

    /// <summary>
    /// Shared fit path that returns a result without building the model, so
    /// statistics such as R-squared and the information criteria are computed once
    /// rather than twice.
    /// </summary>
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
        var initialGuess = new AnsahKnowlesBubaInitialGuess(1.0, 0.5);
        // The start here is used only to construct the model. The builder is handed the strategy
        // itself.
        double[] start = initialGuess.ComputeInitialGuess(time, rate, lower, upper);

        // The model is constructed at the strategy's starting point.
        var model = new AnsahKnowlesBubaDecline(start[0], start[1], start[2]);

        var builder = CreateBuilder()
            .WithBounds(lower, upper)
            .WithInitialGuess(initialGuess);

        // Both branches share the same builder. Only the amount of reporting differs.
        return withStatistics
            ? builder.FitWithResult(model, time, rate, weights: weights)
            : builder.FitCore(model, time, rate, weights: weights);
    }
}
