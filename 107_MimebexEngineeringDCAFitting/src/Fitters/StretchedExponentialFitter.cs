using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting;
using Mimebex.Engineering.DCA.Fitting.Abstractions;
using Mimebex.Engineering.DCA.Fitting.InitialGuess;
using Mimebex.Engineering.DCA.Fitting.Utils;

namespace Mimebex.Engineering.DCA.Fitting.Fitters;

/// <summary>
/// Fitting StretchedExponentialDecline.
/// </summary>
public static class StretchedExponentialFitter
{

    /// <summary>
    /// Tau 最小值，防止除零. Default: 1e-6.
    /// </summary>
    public static double TauMin { get; } = 1e-6;

    /// <summary>
    /// Tau 最大值. Default: 1e+6 (1 million days).
    /// </summary>
    public static double TauMax { get; } = 1e+6;

    /// <summary>
    /// N 指数最小值. Default: 0.
    /// </summary>
    public static double NMin { get; } = 0;

    /// <summary>
    /// Default maximum for exponent n. Default: 5.
    /// </summary>
    public static double NMax { get; } = 5;

    /// <summary>
    /// Whether to minimise the error on log rates. Default: true.
    /// </summary>
    public static bool UseLogError { get; } = true;

    /// <summary>
    /// 获取边界，使用 production 作为第一个参数的上界
    /// </summary>
    private static void GetBounds(IReadOnlyList<double> rate, out double[] lower, out double[] upper)
    {
        // The empty-list branch gives bounds [0, 2] for the first parameter. FitCore validates
        // before calling this.
        double start = rate.Count > 0 ? rate.Min() : 0.0;
        double end = rate.Count > 0 ? rate.Max() : 1.0;
        // Order is [first parameter, tau, n]. The first parameter lies between the lowest rate and
        // twice the highest, so rates 20..300 give [20, 600]. Unlike the power-law fitter, the
        // lower bound is not halved.
        lower = [start, TauMin, NMin];
        upper = [2.0 * end, TauMax, NMax];
    }

    private static FitterBuilder CreateBuilder()
    {
        // This is a single run with no multi-start, so it has a smaller budget than the power-law
        // fitter.
        var builder = new FitterBuilder().WithNelderMead(1000, 1e-8);
        return UseLogError ? builder.WithLogSse(1e-9) : builder.WithSse();
    }

    /// <summary>
    /// Fit StretchedExponentialDecline model to decline data.
    /// </summary>
    /// <param name="time">Time array in days (elapsed time)</param>
    /// <param name="rate">Production rates (BOE/d)</param>
    /// <param name="weights">Optional observation weights (1 = normal, 0 = masked)</param>
    /// <returns>Fitted decline model</returns>
    public static StretchedExponentialDecline Fit(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights, withStatistics: false);
        // Parameters are read back in the same order as the bound arrays.
        return new StretchedExponentialDecline(
            result.Parameters[0], result.Parameters[1], result.Parameters[2]);
    }

    /// <summary>
    /// Fit with full result including statistics.
    /// </summary>
    /// <param name="time">Time array in days (elapsed time)</param>
    /// <param name="rate">Production rates (BOE/d)</param>
    /// <param name="weights">Optional observation weights (1 = normal, 0 = masked)</param>
    /// <returns>Fit result with statistics</returns>
    public static (StretchedExponentialDecline Model, FitResult Result) FitWithResult(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights = null)
    {
        var result = FitCore(time, rate, weights, withStatistics: true);
        return (new StretchedExponentialDecline(result.Parameters[0], result.Parameters[1], result.Parameters[2]),
            result);
    }

    private static FitResult FitCore(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? weights,
        bool withStatistics = false)
    {
        ObservedDataValidator.ValidateInputs(time, rate, weights);

        GetBounds(rate, out var lower, out var upper);

        var initialGuessStrategy = new StretchedExponentialInitialGuess(1.0, 1.0);
        var initialGuesses = initialGuessStrategy.ComputeInitialGuess(time, rate, lower, upper);

        var initialModel = new StretchedExponentialDecline(
            initialGuesses[0], initialGuesses[1], initialGuesses[2]);

        var builder = CreateBuilder()
            .WithBounds(lower, upper)
            .WithInitialGuess(initialGuessStrategy);

        // No start vector is passed here; the strategy handed to the builder supplies it, and
        // initialGuesses only seed initialModel.
        return withStatistics
            ? builder.FitWithResult(initialModel, time, rate, null, weights)
            : builder.FitCore(initialModel, time, rate, null, weights);
    }
}
