using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;
using Mimebex.Engineering.DCA.Fitting.InitialGuess;
using Mimebex.Engineering.DCA.Fitting.Utils;

namespace Mimebex.Engineering.DCA.Fitting.Fitters;

/// <summary>
/// Provides convenient fitting of the Extended Exponential decline model to production rate–time data.
/// </summary>
public static class ExtendedExponentialFitter
{
    /// <summary>
    /// Evaluation budget for the public Fit and FitWithResult. The internal Fit overload lets
    /// callers in the assembly pass a different budget.
    /// </summary>
    private const int MaxEvaluations = 5000;

    #region Configuration properties

    /// <summary>Minimum search bound for βL (per day).</summary>
    public static double BetaLMin { get; } = 1e-10;

    /// <summary>Maximum search bound for βL (per day).</summary>
    public static double BetaLMax { get; } = 1.0;

    /// <summary>Minimum search bound for βE (dimensionless).</summary>
    public static double BetaEMin { get; } = 0.0;

    /// <summary>Maximum search bound for βE (dimensionless).</summary>
    public static double BetaEMax { get; } = 10.0;

    /// <summary>Minimum search bound for n (dimensionless).</summary>
    public static double NMin { get; } = 1e-2;

    /// <summary>Maximum search bound for n (dimensionless).</summary>
    public static double NMax { get; } = 3.0;

    /// <summary>Whether to use log-SSE objective function.</summary>
    public static bool UseLogError { get; } = true;

    #endregion

    /// <summary>
    /// Bounds are ordered qi, βL, βE, n. Only qi depends on the data; the others come from the
    /// configuration properties.
    /// </summary>
    private static void GetBounds(
        IReadOnlyList<double> rate,
        out double[] lower,
        out double[] upper)
    {
        double minRate = rate.Min();
        double maxRate = rate.Max();
        
        // Reasonable qi bounds: from half of minimum rate to double maximum rate
        double qiMin = minRate * 0.5;
        // Rates from 40 to 200 give qi in [20, 400]. If all rates are zero, the qi range collapses
        // to [0, 0].
        double qiMax = maxRate * 2.0;
        
        lower = new[] { qiMin, BetaLMin, BetaEMin, NMin };
        upper = new[] { qiMax, BetaLMax, BetaEMax, NMax };
    }

    private static FitterBuilder CreateBuilder(int maxEvaluations)
    {
        var builder = new FitterBuilder().WithNelderMead(maxEvaluations, 1e-8);
        return UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();
    }

    /// <summary>
    /// Fits an Extended Exponential model to the given observations.
    /// Parameter bounds and initial guess are derived from the observed rate.
    /// </summary>
    /// <param name="time">Observation times (days). Must be increasing and have the same length as <paramref name="rate"/>.</param>
    /// <param name="rate">Observed production rate at each time. Must be non-negative.</param>
    /// <param name="weights">Optional weights for each observation. Must have the same length as <paramref name="time"/>.</param>
    /// <returns>A calibrated <see cref="ExtendedExponentialDecline"/> instance.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="time"/> or <paramref name="rate"/> is null.</exception>
    /// <exception cref="ArgumentException">Collections have different lengths, fewer than two points, non-increasing time, or negative rate.</exception>
    /// <exception cref="InvalidOperationException">Optimisation failed to converge.</exception>
    public static ExtendedExponentialDecline Fit(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        // Statistics are not computed on this path, and only the model is kept from the tuple.
        return FitCore(time, rate, weights, MaxEvaluations, withStatistics: false).model;
    }

    /// <summary>
    /// Fits an Extended Exponential model to the given observations with configurable maximum evaluations.
    /// </summary>
    /// <param name="time">Observation times (days).</param>
    /// <param name="rate">Observed production rate.</param>
    /// <param name="weights">Optional weights for each observation.</param>
    /// <param name="maxEvaluations">Maximum function evaluations for optimisation.</param>
    /// <returns>A calibrated <see cref="ExtendedExponentialDecline"/> instance.</returns>
    internal static ExtendedExponentialDecline Fit(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        int maxEvaluations)
    {
        // maxEvaluations goes straight to the optimiser setup without a range check here.
        return FitCore(time, rate, weights, maxEvaluations, withStatistics: false).model;
    }

    /// <summary>
    /// Fits an Extended Exponential model and returns both the model and fit statistics.
    /// Parameter bounds and initial guess are derived from the observed rate.
    /// </summary>
    /// <param name="time">Observation times (days). Must be increasing and have the same length as <paramref name="rate"/>.</param>
    /// <param name="rate">Observed production rate at each time. Must be non-negative.</param>
    /// <param name="weights">Optional weights for each observation. Must have the same length as <paramref name="time"/>.</param>
    /// <returns>A tuple containing the fitted <see cref="ExtendedExponentialDecline"/> model and the <see cref="FitResult"/>.</returns>
    public static (ExtendedExponentialDecline model, FitResult result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        return FitCore(time, rate, weights, MaxEvaluations, withStatistics: true);
    }

    private static (ExtendedExponentialDecline model, FitResult result) FitCore(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        int maxEvaluations,
        bool withStatistics)
    {
        // This must run before GetBounds, whose Min and Max throw on an empty sequence.
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out var lower, out var upper);

        var guessFunc = new ExtendedExponentialInitialGuess(0.001, 0.5);
        // The guess receives the same bounds that are later handed to the builder.
        var initialGuess = guessFunc.ComputeInitialGuess(time, rate, lower, upper);

        var startModel = new ExtendedExponentialDecline(
            initialGuess[0], initialGuess[1], initialGuess[2], initialGuess[3]);

        var builder = CreateBuilder(maxEvaluations)
            .WithBounds(lower, upper)
            .WithInitialGuess(guessFunc);

        var fitResult = withStatistics
            ? builder.FitWithResult(startModel, time, rate, null, weights)
            : builder.FitCore(startModel, time, rate, null, weights);

        // Parameters are read by position in the qi, βL, βE, n order set by GetBounds.
        var model = new ExtendedExponentialDecline(
            fitResult.Parameters[0], fitResult.Parameters[1], fitResult.Parameters[2], fitResult.Parameters[3]);

        // The model is built from the fitted values without adjustment, so it matches the
        // parameters in the returned FitResult.
        return (model, fitResult);
    }
}
