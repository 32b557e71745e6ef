namespace Mimebex.Engineering.DCA.Fitting.Fitters;

using Abstractions;
using DeclineModels;
using InitialGuess;
using Objectives;
using Optimizers;
using Mimebex.Numerics.Statistics;
using Utils;

/// <summary>
/// Fits the cumulative relation of a decline curve. Fitting the curve's original form,
/// <c>Q = Q(t; θ)</c>, weights its fit to the years a well produces at the sampled rate; fitting the
/// rate versus cumulative form, <c>Q(Q_p; θ)</c>, weights it by recovery instead.
/// </summary>
public static class CumulativeFitter
{
    /// <summary>
    /// The objective assigned to a candidate the model cannot produce, which keeps the search in
    /// bounds instead of letting a non-finite rate poison the minimization.
    /// </summary>
    private const double BadCandidate = 1e30;

    /// <summary>
    /// Fits the cumulative relation <c>(Gp, t)</c>, which weights the fit by time. The candidate's cumulative is
    /// evaluated at <paramref name="time"/>, so <paramref name="model"/> must provide a cumulative model.
    /// </summary>
    /// <param name="model">The cumulative model whose parameters are bound and fitted.</param>
    /// <param name="time">The observed times.</param>
    /// <param name="cumulative">The observed cumulative production at each time.</param>
    /// <param name="lowerBounds">The lower bounds, in the same order as the model's parameters.</param>
    /// <param name="upperBounds">The upper bounds, in the same order as the model's parameters.</param>
    /// <param name="initialGuess">The starting parameters in the same order as the model's parameters.</param>
    /// <param name="weights">Optional per-observation weights, or null for an unweighted fit.</param>
    /// <param name="objective">The residual-summarizing objective, or null for the default objective.</param>
    /// <returns>A <see cref="FitResult"/> whose <c>Parameters</c> are the solved values and whose <c>RSquared</c> is the goodness of fit of the predicted against the observed values.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="model"/> or a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the bounds, the parameter counts or the data disagree.</exception>
    public static FitResult FitCumulative(
        DeclineModelBase model,
        IReadOnlyList<double> time,
        IReadOnlyList<double> cumulative,
        double[] lowerBounds,
        double[] upperBounds,
        double[] initialGuess,
        IReadOnlyList<double>? weights = null,
        IObjectiveFunction? objective = null)
    {
        ArgumentNullException.ThrowIfNull(model);
        ObservedDataValidator.ValidateCumulativeInputs(time, cumulative);
        // Weights are checked against the number of cumulative points, the series the residuals
        // run against.
        ValidateWeights(weights, cumulative.Count);

        IObjectiveFunction objective0 = objective ?? new SseObjective();
        // The times are copied once, so every candidate evaluation indexes the same array.
        double[] times = [.. time];

        // The candidate's cumulative production, against which the residuals run.
        double[] Predict(double[] parameters)
        {
            // This writes into the caller's model. After the fit, the model holds the solved
            // parameters.
            model.Parameters = parameters;
            var predicted = new double[times.Length];
            for (int k = 0; k < times.Length; k++)
            {
                predicted[k] = model.Cumulative(times[k]);
            }
            return predicted;
        }

        // Only Predict differs from FitRateVersusCumulative. Bounds, search and scoring are
        // shared.
        return FitCore(model, cumulative, Predict, lowerBounds, upperBounds, initialGuess, weights, objective0);
    }

    /// <summary>
    /// Fits the rate versus cumulative relation <c>(Gp, q)</c>, which weights the fit by recovery. The candidate's
    /// rate is read at the time at which it has produced each observed cumulative, so <paramref name="model"/>
    /// must provide a cumulative model. If no finite time reaches an observed cumulative, the
    /// model's rate there is zero.
    /// </summary>
    /// <param name="model">The cumulative model whose parameters are bound and fitted.</param>
    /// <param name="cumulative">The observed cumulative production at each rate.</param>
    /// <param name="rate">The observed rate at each cumulative.</param>
    /// <param name="lowerBounds">The lower bounds, in the same order as the model's parameters.</param>
    /// <param name="upperBounds">The upper bounds, in the same order as the model's parameters.</param>
    /// <param name="initialGuess">The starting parameters in the same order as the model's parameters.</param>
    /// <param name="weights">Optional per-observation weights, or null for an unweighted fit.</param>
    /// <param name="objective">The residual-summarizing objective, or null for the default objective.</param>
    /// <returns>A <see cref="FitResult"/> whose <c>Parameters</c> are the solved values and whose <c>RSquared</c> is the goodness of fit of the predicted against the observed rate.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="model"/> or a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the bounds, the parameter counts or the data disagree.</exception>
    public static FitResult FitRateVersusCumulative(
        DeclineModelBase model,
        IReadOnlyList<double> cumulative,
        IReadOnlyList<double> rate,
        double[] lowerBounds,
        double[] upperBounds,
        double[] initialGuess,
        IReadOnlyList<double>? weights = null,
        IObjectiveFunction? objective = null)
    {
        ArgumentNullException.ThrowIfNull(model);
        ObservedDataValidator.ValidateRateVersusCumulativeInputs(cumulative, rate);
        // Weights are checked against the number of rates, the series the residuals run against.
        ValidateWeights(weights, rate.Count);

        IObjectiveFunction objective0 = objective ?? new SseObjective();
        double[] cumulatives = [.. cumulative];

        // A non-finite TimeToCumulative means the model's recovery never reaches that
        // cumulative, so the candidate's rate there is taken as zero.
        double[] Predict(double[] parameters)
        {
            model.Parameters = parameters;
            var predicted = new double[cumulatives.Length];
            for (int k = 0; k < cumulatives.Length; k++)
            {
                // The tolerance 1e-9 and the limit of 100 are passed to the model's inversion for
                // every point of every candidate.
                double time = model.TimeToCumulative(cumulatives[k], 1e-9, 100);
                predicted[k] = double.IsFinite(time) ? model.Rate(time) : 0.0;
            }
            return predicted;
        }

        // Some candidates score as having zero rate at unreachable points, so the search can
        // settle where the curve falls short of the data. The check below catches that.
        var fit = FitCore(model, rate, Predict, lowerBounds, upperBounds, initialGuess, weights, objective0);
        model.Parameters = fit.Parameters;
        foreach (double gp in cumulatives)
        {
            // One unreachable observed cumulative rejects the whole fit. The rejection still
            // carries the parameters and R².
            if (!double.IsFinite(model.TimeToCumulative(gp, 1e-9, 100)))
            {
                // The fitted curve stays below the observed cumulative, so its rate at that
                // cumulative is no defined value and the fit is rejected.
                return FitResult.Rejected(
                    fit.Parameters,
                    fit.RSquared,
                    $"The fitted model never reaches the observed cumulative {gp}: "
                        + "the search stayed below the data. Start it from a guess "
                        + "whose ultimate recovery is above the data's cumulative.",
                    fit.AttemptCount);
            }
        }
        // This is reached only when every observed cumulative is reachable under the solved
        // parameters.
        return fit;
    }

    /// <summary>
    /// Estimates Arps <c>qi</c>, <c>di</c> and <c>b</c> from observed cumulative and rate data on an
    /// arithmetic time axis, for warm-starting a cumulative fit.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <paramref name="defaultB"/> is carried through unchanged.
    /// </para>
    /// <para>
    /// The rates between samples are derived from the cumulative differences; regressing their
    /// logarithm against the interval midpoints gives <c>Di</c>, and <c>qi</c> is the largest rate
    /// rolled back to time zero with that decline. Intervals whose rate is not positive are left
    /// out of the regression rather than poisoning it.
    /// </para>
    /// </remarks>
    /// <param name="time">The observed times.</param>
    /// <param name="cumulative">The observed cumulative production at each time.</param>
    /// <param name="defaultB">The decline exponent, which the data cannot determine on its own.</param>
    /// <returns>An initial guess in the order <c>(qi, di, b)</c>.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the inputs are inconsistent or too short.</exception>
    public static double[] ArpsInitialGuessFromCumulative(
        IReadOnlyList<double> time,
        IReadOnlyList<double> cumulative,
        double defaultB = 0.5)
    {
        ObservedDataValidator.ValidateCumulativeInputs(time, cumulative);

        int numStates = time.Count;
        // n samples give n-1 intervals, each with a rate and a midpoint.
        int numRatios = numStates - 1;
        var x = new double[numRatios];
        var yRate = new double[numRatios];

        for (int k = 0; k < numRatios; k++)
        {
            double dt = time[k + 1] - time[k];
            x[k] = 0.5 * (time[k] + time[k + 1]);
            // For example, cumulatives 0 and 100 at times 0 and 10 give rate 10 at midpoint 5. A
            // non-increasing time gives 0, which is skipped below.
            yRate[k] = dt > 0.0 ? (cumulative[k + 1] - cumulative[k]) / dt : 0.0;
        }

        double sx = 0.0;
        double sy = 0.0;
        double sxx = 0.0;
        double sxy = 0.0;
        int n = 0;
        for (int k = 0; k < yRate.Length; k++)
        {
            // The logarithm needs a positive rate. Flat or falling cumulative intervals are left
            // out.
            if (yRate[k] <= 0.0)
            {
                continue;
            }
            double logRate = Math.Log(yRate[k]);
            sx += x[k];
            sy += logRate;
            sxx += x[k] * x[k];
            sxy += x[k] * logRate;
            n++;
        }

        double initialDi = 0.1;
        // With fewer than two usable intervals the slope is undefined, so Di stays at 0.1.
        if (n >= 2)
        {
            double denominator = (n * sxx) - (sx * sx);
            // The denominator is zero only when every usable midpoint is the same.
            if (Math.Abs(denominator) > 0.0)
            {
                // A falling log rate gives a negative slope and so a positive Di. For example, a
                // log rate that drops 0.1 per unit time gives Di 0.1. A rising rate is held at the
                // 1e-6 floor.
                initialDi = Math.Clamp(-((n * sxy) - (sx * sy)) / denominator, 1e-6, 1.0);
            }
        }

        double initialQi = 0.0;
        for (int k = 0; k < yRate.Length; k++)
        {
            if (yRate[k] <= 0.0)
            {
                continue;
            }
            // qi = q·exp(Di·t) rolls each rate back to time zero. For example, rate 90 at midpoint
            // 1 with Di 0.105 gives about 100.
            double intercept = yRate[k] * Math.Exp(initialDi * x[k]);
            if (intercept > initialQi)
            {
                initialQi = intercept;
            }
        }

        if (initialQi <= 0.0)
        {
            // If no interval gave a positive rate, the mean rate over the whole span is used. The
            // fallback is 1 when the last time is not positive.
            initialQi = cumulative.Count > 0 && time[^1] > 0.0
                ? cumulative[^1] / time[^1]
                : 1.0;
        }
        return [initialQi, initialDi, defaultB];
    }

    /// <summary>
    /// Estimates Arps <c>qi</c>, <c>di</c> and <c>b</c> from observed rate versus cumulative data, for warm-starting a
    /// cumulative fit.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <paramref name="defaultB"/> is carried through unchanged.
    /// </para>
    /// <para>
    /// A straight line is fitted to rate against cumulative, so no time is needed. <c>Di</c> is the
    /// negated slope; <c>qi</c> is the extrapolated rate at zero cumulative, kept at no less than
    /// a small positive floor.
    /// </para>
    /// </remarks>
    /// <param name="cumulative">The observed cumulative production at each rate.</param>
    /// <param name="rate">The observed rate at each cumulative.</param>
    /// <param name="defaultB">The decline exponent, which the data cannot determine on its own.</param>
    /// <returns>An initial guess in the order <c>(qi, di, b)</c>.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the inputs are inconsistent or too short.</exception>
    public static double[] ArpsInitialGuessFromRateVersusCumulative(
        IReadOnlyList<double> cumulative,
        IReadOnlyList<double> rate,
        double defaultB = 0.5)
    {
        ObservedDataValidator.ValidateRateVersusCumulativeInputs(cumulative, rate);

        double sx = 0.0;
        double sy = 0.0;
        double sxx = 0.0;
        double sxy = 0.0;
        for (int k = 0; k < cumulative.Count; k++)
        {
            sx += cumulative[k];
            sy += rate[k];
            sxx += cumulative[k] * cumulative[k];
            sxy += cumulative[k] * rate[k];
        }
        int n = cumulative.Count;

        double denominator = (n * sxx) - (sx * sx);
        // If all cumulatives are equal, the slope is taken as zero. That leaves Di at its 1e-6
        // floor and qi at the mean rate.
        double slope = Math.Abs(denominator) > 0.0 ? ((n * sxy) - (sx * sy)) / denominator : 0.0;
        // This is the line's intercept at zero cumulative. For example, rate 100 at 0 and 50 at
        // 500 give slope -0.1, so qi is 100 and Di is 0.1.
        double initialQi = (sy - (slope * sx)) / n;
        double initialDi = Math.Clamp(-slope, 1e-6, 1.0);
        // A rising trend can push the intercept to zero or below, so qi is floored at 1e-6.
        return [Math.Max(initialQi, 1e-6), initialDi, defaultB];
    }

    /// <summary>
    /// Rejects a non-finite weight or one of the wrong count before the fit runs, because the fitter
    /// folds the weights in silently.
    /// </summary>
    /// <param name="weights">The per-observation weights, or null for an unweighted fit.</param>
    /// <param name="count">The number of observations the weights must match.</param>
    /// <exception cref="ArgumentException">Thrown when the weights count or a weight value is invalid.</exception>
    private static void ValidateWeights(IReadOnlyList<double>? weights, int count)
    {
        if (weights is null)
        {
            return;
        }

        if (weights.Count != count)
        {
            throw new ArgumentException($"weights.Count ({weights.Count}) must equal the number of observations ({count})");
        }
        for (int i = 0; i < weights.Count; i++)
        {
            // Zero is allowed and drops an observation from the fit. Negative, NaN and infinite
            // weights are rejected.
            if (double.IsNaN(weights[i]) || double.IsInfinity(weights[i]) || weights[i] < 0.0)
            {
                throw new ArgumentException("Weight values must be finite and >= 0.");
            }
        }
    }

    /// <summary>
    /// The shared fit body behind <see cref="FitCumulative"/> and
    /// <see cref="FitRateVersusCumulative"/>. <paramref name="predictor"/> supplies the candidate's
    /// prediction at the sampled points, which is all that differs between the two forms.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The Nelder-Mead search needs a start and bounds that carry the same length as the model's
    /// parameters. A bad pairing would surface as an index error, so it is rejected here with an
    /// argument exception naming the mismatch. A search that does not converge within its
    /// iterations is reported as an argument exception rather than as a fit.
    /// </para>
    /// </remarks>
    /// <param name="model">The model whose parameters are bound and fitted.</param>
    /// <param name="observed">The observed values the fit runs against.</param>
    /// <param name="predictor">Maps a trial parameter array to the model's prediction at the sampled points.</param>
    /// <param name="lowerBounds">The lower bounds, in the same order as the model's parameters.</param>
    /// <param name="upperBounds">The upper bounds, in the same order as the model's parameters.</param>
    /// <param name="initialGuess">The starting parameters in the same order as the model's parameters.</param>
    /// <param name="weights">Optional per-observation weights, or null for an unweighted fit.</param>
    /// <param name="objective">The residual-summarizing objective to minimize.</param>
    /// <returns>A <see cref="FitResult"/> at the converged parameter array.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a bound or the guess is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the bounds, the guess or the model disagree in length, or the search does not converge.</exception>
    private static FitResult FitCore(
        DeclineModelBase model,
        IReadOnlyList<double> observed,
        Func<double[], double[]> predictor,
        double[] lowerBounds,
        double[] upperBounds,
        double[] initialGuess,
        IReadOnlyList<double>? weights,
        IObjectiveFunction objective)
    {
        ArgumentNullException.ThrowIfNull(lowerBounds);
        ArgumentNullException.ThrowIfNull(upperBounds);
        ArgumentNullException.ThrowIfNull(initialGuess);
        // All three arrays must have the same length before comparing them against the model.
        if (lowerBounds.Length != upperBounds.Length || lowerBounds.Length != initialGuess.Length)
        {
            throw new ArgumentException("The bounds and the initial guess must have one entry per parameter.");
        }
        // A mismatch here would otherwise surface as an index error deep inside the search.
        if (lowerBounds.Length != model.Parameters.Length)
        {
            throw new ArgumentException(
                $"The bounds and the initial guess have {lowerBounds.Length} entries "
                + $"but the model has {model.Parameters.Length} parameters.");
        }

        // The iteration limit and tolerance here are fixed and do not follow any builder settings.
        var optimizer = new NelderMeadOptimizer { MaxIterations = 1000, ConvergenceTolerance = 1e-8 };

        double[] solution;
        try
        {
            solution = optimizer.Minimize(
                parameters =>
                {
                    // Only the listed exception types are turned into a bad score. Any other
                    // exception ends the search.
                    try
                    {
                        model.Parameters = parameters;
                        double[] predicted = predictor(parameters);
                        for (int j = 0; j < predicted.Length; j++)
                        {
                            // A single non-finite prediction is enough to score the candidate as
                            // bad. This stops NaN from reaching the objective.
                            if (!double.IsFinite(predicted[j]))
                            {
                                return BadCandidate;
                            }
                        }
                        double value = objective.Compute(observed, predicted, weights);
                        return double.IsFinite(value) ? value : BadCandidate;
                    }
                    catch (Exception ex) when (ex is ArgumentException or ArithmeticException or InvalidOperationException or IndexOutOfRangeException or NotSupportedException)
                    {
                        return BadCandidate;
                    }
                },
                initialGuess,
                lowerBounds,
                upperBounds);
        }
        catch (Mimebex.Numerics.Optimization.MinimizerException ex) when (ex.Result is { Converged: false })
        {
            // The limit reported is the configured maximum, not a count taken from the search.
            int iterations = optimizer.MaxIterations;
            throw new ArgumentException(
                    $"The {model.GetType().Name} fit did not converge within {iterations} objective evaluations.",
                    ex);
        }

        // This leaves the caller's model at the solution and feeds the same parameters to the R²
        // prediction.
        model.Parameters = solution;
        // R² is computed without the fit's weights, so it measures the unweighted agreement of
        // predicted and observed values.
        double rSquared = Regression.GoodnessOfFit(observed, predictor(solution), null).Item1;
        // This path always reports one attempt.
        return FitResult.Success(solution, rSquared, 1);
    }
}
