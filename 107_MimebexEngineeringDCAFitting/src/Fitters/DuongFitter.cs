using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters; // for FitResult
using Mimebex.Engineering.DCA.Fitting.InitialGuess;
using Mimebex.Engineering.DCA.Fitting.Utils;

namespace Mimebex.Engineering.DCA.Fitting.Fitters;

/// <summary>
/// Provides convenient fitting of Duong decline to production rate–time data.
/// Weights can be used to give more importance to certain observations (e.g. recent data).
/// </summary>
public static class DuongFitter
{
    #region Configuration properties

    /// <summary>Minimum search bound for the first Duong parameter (a).</summary>
    public static double AMin { get; } = 0.00001;

    /// <summary>Maximum search bound for the first Duong parameter (a).</summary>
    public static double AMax { get; } = 5.0;

    /// <summary>Minimum search bound for the second Duong parameter (m).</summary>
    public static double MMin { get; } = 0.00001;

    /// <summary>Maximum search bound for the second Duong parameter (m).</summary>
    public static double MMax { get; } = 2;

    /// <summary>Whether to use log-SSE objective function.</summary>
    public static bool UseLogError { get; } = true;

    #endregion
    /// <summary>
    /// Bound arrays are ordered a, m, then two rate-scaled parameters. DuongDecline receives the
    /// fitted values in this same order.
    /// </summary>
    private static void GetBounds(
        IReadOnlyList<double> rate,
        out double[] lower,
        out double[] upper)
    {        
        // The third parameter is searched between the lowest and highest observed rate, and the
        // fourth between zero and the lowest rate. Rates from 30 to 120 give [30, 120] and [0,
        // 30]. If every rate is zero, both ranges collapse to zero.
        lower = new double[] { AMin, MMin, rate.Min(), 0 };
        upper = new double[] { AMax, MMax, rate.Max(), rate.Min() };
    }

    private static FitterBuilder CreateBuilder()
    {
        // The single-start budget is 1000 evaluations, a fifth of the Extended Exponential
        // default.
        var builder = new FitterBuilder().WithNelderMead(1000, 1e-8);
        return UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();
    }
    /// <summary>
    /// Fits a Duong decline model to the given observations.
    /// Parameter bounds and initial guess are derived from the observed rate.
    /// </summary>
    /// <param name="time">Observation times (days). Must be increasing and have the same length as <paramref name="rate"/>.</param>
    /// <param name="rate">Observed production rate at each time. Must be non-negative.</param>
    /// <param name="weights">Optional weights for each observation. Must have the same length as <paramref name="time"/>.</param>
    /// <returns>A calibrated <see cref="DuongDecline"/> instance.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="time"/> or <paramref name="rate"/> is null.</exception>
    /// <exception cref="ArgumentException">Collections have different lengths, fewer than two points, non-increasing time, or negative rate.</exception>
    /// <exception cref="InvalidOperationException">Optimisation failed to converge.</exception>
    public static DuongDecline Fit(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights, withStatistics: false);
        // Parameters are read by position and must follow the bound order set in GetBounds.
        return new DuongDecline(result.Parameters[0], result.Parameters[1], result.Parameters[2], result.Parameters[3]);
    }

    /// <summary>
    /// Fits a Duong decline model and returns both the model and fit statistics.
    /// Parameter bounds and initial guess are derived from the observed rate.
    /// </summary>
    /// <param name="time">Observation times (days). Must be increasing and have the same length as <paramref name="rate"/>.</param>
    /// <param name="rate">Observed production rate at each time. Must be non-negative.</param>
    /// <param name="weights">Optional weights for each observation. Must have the same length as <paramref name="time"/>.</param>
    /// <returns>A tuple containing the fitted <see cref="DuongDecline"/> model and the <see cref="FitResult"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="time"/> or <paramref name="rate"/> is null.</exception>
    /// <exception cref="ArgumentException">Collections have different lengths, fewer than two points, non-increasing time, or negative rate.</exception>
    /// <exception cref="InvalidOperationException">Optimisation failed to converge.</exception>
    public static (DuongDecline model, FitResult result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights, withStatistics: true);        
        return (new DuongDecline(result.Parameters[0], result.Parameters[1], result.Parameters[2], result.Parameters[3]), result);
    }


    private static FitResult FitCore(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        bool withStatistics = false)
    {
        // Validation must run first, because GetBounds calls Min and Max, which throw on an empty
        // sequence.
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out var lower, out var upper);

        var guessFunc = new DuongInitialGuess(2.5, 1.0);
        // The guess receives the same bounds that are later handed to the builder, so both work
        // inside one search box.
        var initialGuess = guessFunc.ComputeInitialGuess(time, rate, lower, upper);

        var startModel = new DuongDecline(initialGuess[0], initialGuess[1], initialGuess[2], initialGuess[3]);

        var builder = CreateBuilder()
            .WithBounds(lower, upper)
            .WithInitialGuess(guessFunc);

        // Only the statistics branch calls FitWithResult. Both branches return a FitResult, so Fit
        // and FitWithResult read parameters the same way.
        return withStatistics
            ? builder.FitWithResult(startModel, time, rate, null, weights)
            : builder.FitCore(startModel, time, rate, null, weights);
    }
}
