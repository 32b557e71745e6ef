using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;
using Mimebex.Engineering.DCA.Fitting.InitialGuess;
using Mimebex.Engineering.DCA.Fitting.Utils;

namespace Mimebex.Engineering.DCA.Fitting.Fitters;

/// <summary>
/// Provides convenient fitting of Logistic Growth decline to production rate–time data.
/// Weights can be used to give more importance to certain observations (e.g. recent data).
/// </summary>
public static class LogisticGrowthFitter
{
    #region Configuration properties

    /// <summary>Minimum search bound for the carrying capacity parameter (K).</summary>
    public static double KMin { get; } = 1e-6;

    /// <summary>Maximum search bound for the carrying capacity parameter (K).</summary>
    public static double KMax { get; } = 1e12;

    /// <summary>Minimum search bound for the shape parameter (a).</summary>
    public static double AMin { get; } = 1e-6;

    /// <summary>Maximum search bound for the shape parameter (a).</summary>
    public static double AMax { get; } = 1e12;

    /// <summary>Minimum search bound for the exponent parameter (n).</summary>
    public static double NMin { get; } = 0.01;

    /// <summary>Maximum search bound for the exponent parameter (n).</summary>
    public static double NMax { get; } = 2.0;

    /// <summary>Whether to use log-SSE objective function.</summary>
    public static bool UseLogError { get; } = true;

    #endregion

    // ---------------------------------------------------------------------
    // Private helpers
    // ---------------------------------------------------------------------
    private static void GetBounds(out double[] lower, out double[] upper)
    {
        // These bounds are constant and do not use the observed data, unlike the other fitters.
        // The order is K, a, n, and K and a each span 1e-6 to 1e12.
        lower = new[] { KMin, AMin, NMin };
        upper = new[] { KMax, AMax, NMax };
    }

    /// <summary>
    /// The budget is 1000 evaluations with a relative tolerance of 1e-8.
    /// </summary>
    private static FitterBuilder CreateBuilder()
    {
        var builder = new FitterBuilder().WithNelderMead(1000, 1e-8);
        return UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();
    }

    // ---------------------------------------------------------------------
    // Fit methods
    // ---------------------------------------------------------------------
    /// <summary>
    /// Fits a Logistic Growth decline model to the given observations.
    /// Parameter bounds and initial guess are derived from the observed rate.
    /// </summary>
    /// <param name="time">Observation times (days). Must be increasing and have the same length as <paramref name="rate"/>.</param>
    /// <param name="rate">Observed production rate at each time. Must be non-negative.</param>
    /// <param name="weights">Optional weights for each observation. Must have the same length as <paramref name="time"/>.</param>
    /// <returns>A calibrated <see cref="LogisticGrowthDecline"/> instance.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="time"/> or <paramref name="rate"/> is null.</exception>
    /// <exception cref="ArgumentException">Collections have different lengths, fewer than two points, non-increasing time, or negative rate.</exception>
    /// <exception cref="InvalidOperationException">Optimisation failed to converge.</exception>
    public static LogisticGrowthDecline Fit(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights, withStatistics: false);
        // Three parameters are read by position in the K, a, n order of GetBounds.
        return new LogisticGrowthDecline(result.Parameters[0], result.Parameters[1], result.Parameters[2]);
    }

    /// <summary>
    /// Fits a Logistic Growth decline model and returns both the model and fit statistics.
    /// Parameter bounds and initial guess are derived from the observed rate.
    /// </summary>
    /// <param name="time">Observation times (days). Must be increasing and have the same length as <paramref name="rate"/>.</param>
    /// <param name="rate">Observed production rate at each time. Must be non-negative.</param>
    /// <param name="weights">Optional weights for each observation. Must have the same length as <paramref name="time"/>.</param>
    /// <returns>A tuple containing the fitted <see cref="LogisticGrowthDecline"/> model and the <see cref="FitResult"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="time"/> or <paramref name="rate"/> is null.</exception>
    /// <exception cref="ArgumentException">Collections have different lengths, fewer than two points, non-increasing time, or negative rate.</exception>
    /// <exception cref="InvalidOperationException">Optimisation failed to converge.</exception>
    public static (LogisticGrowthDecline model, FitResult result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights, withStatistics: true);
        return (new LogisticGrowthDecline(result.Parameters[0], result.Parameters[1], result.Parameters[2]), result);
    }

    /// <summary>
    /// Core fitting method that handles initial guess, bounds and optimisation.
    /// </summary>
    private static FitResult FitCore(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        bool withStatistics = false)
    {
        // Input validation (delegated to ObservedDataValidator)
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        // The bounds ignore the data, so only the initial guess adapts to the observations.
        GetBounds(out var lower, out var upper);

        var guessFunc = new LogisticGrowthInitialGuess(0.5);
        // The guess receives the same fixed bounds that are later handed to the builder.
        var initialGuess = guessFunc.ComputeInitialGuess(time, rate, lower, upper);

        var startModel = new LogisticGrowthDecline(initialGuess[0], initialGuess[1], initialGuess[2]);

        var builder = CreateBuilder()
            .WithBounds(lower, upper)
            .WithInitialGuess(guessFunc);

        // FitCore skips statistics and FitWithResult computes them. Both return a FitResult whose
        // Parameters feed the model constructor.
        return withStatistics
            ? builder.FitWithResult(startModel, time, rate, null, weights)
            : builder.FitCore(startModel, time, rate, null, weights);
    }
}
