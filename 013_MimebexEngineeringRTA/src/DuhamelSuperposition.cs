using System;
using System.Collections.Generic;

using Mimebex.Numerics.Laplace;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// Duhamel superposition in the time domain — pressure over an arbitrary rate history, and rate under
/// a step pressure history — both built on a constant-rate solution given in Laplace space.
/// </summary>
public static class DuhamelSuperposition
{
    // Upper bound on the number of answers held in the per-call cache of distinct elapsed times,
    // so that memory stays bounded for long histories.
    private const int MaxHeldAnswers = 1_000_000;

    /// <summary>
    /// Dimensionless pressure ΔP<sub>D</sub> at each evaluation time for a history of step changes in
    /// normalized rate.
    /// </summary>
    /// <remarks>
    /// At index <c>n</c> the contributing sum takes the history strictly before that time, each step's
    /// rate being that history's increment there. A step's time is the instant a new constant rate is
    /// applied; its contribution is 0 at and before that instant.
    /// </remarks>
    /// <param name="constantRatePwdLaplace">
    /// The Laplace-space dimensionless pressure p̄<sub>wD</sub>(s) of a well producing at unit
    /// dimensionless rate. The caller produces this; this method only inverts, weights and sums it.
    /// </param>
    /// <param name="stepStartTimes">
    /// [time] Dimensionless times at which the rate changes.
    /// Must be finite, non-negative, and strictly increasing.
    /// </param>
    /// <param name="normalizedRates">
    /// [rate] The normalized rate q/q<sub>r</sub> during each step, starting with its change at
    /// <paramref name="stepStartTimes"/>[0].
    /// Must pair element-for-element with <paramref name="stepStartTimes"/> and be finite.
    /// </param>
    /// <param name="evaluationTimes">
    /// [time] Dimensionless times at which to return the pressure.
    /// Each must be finite, and none less than the first element of <paramref name="stepStartTimes"/>.
    /// </param>
    /// <returns>
    /// [pressure] Dimensionless pressure at each evaluation time,
    /// elementwise with <paramref name="evaluationTimes"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="constantRatePwdLaplace"/>, either history sequence or the evaluation times are
    /// <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The histories are empty or do not pair element-for-element; a step start is non-finite, negative,
    /// or not after the previous one; or a step value is non-finite.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// An evaluation time is non-finite or before the first step.
    /// </exception>
    public static double[] PressureResponse(
        Func<double, double> constantRatePwdLaplace,
        IReadOnlyList<double> stepStartTimes,
        IReadOnlyList<double> normalizedRates,
        IReadOnlyList<double> evaluationTimes)
    {
        ArgumentNullException.ThrowIfNull(constantRatePwdLaplace);

        // This must run before ValidateEvaluationTimes, which reads stepStartTimes[0] and so
        // depends on the non-empty check here.
        ValidateHistory(stepStartTimes, normalizedRates, nameof(normalizedRates));
        ValidateEvaluationTimes(evaluationTimes, stepStartTimes[0]);

        // The cache is keyed by the exact elapsed time t − tⱼ. On an evenly spaced grid, many (t,
        // tⱼ) pairs give the same difference and reuse one inversion. Because the cache lives only
        // for this call, answers never carry over to a different Laplace function.
        Dictionary<double, double> cache = new();
        double[] deltaP = new double[evaluationTimes.Count];

        // Evaluation times need not be sorted or distinct. Each one is summed on its own over the
        // steps before it, so before caching the work can reach evaluations × steps inversions.
        for (int n = 0; n < evaluationTimes.Count; n++)
        {
            double t = evaluationTimes[n];
            double sum = 0d;

            // Σ over the rate history strictly before t of (q_j/q_r - q_{j-1}/q_r) * Pwd(t - tⱼ).
            // previousRate carries the normalized rate across the overlap at tⱼ; 0 before the first step.
            double previousRate = 0d;

            for (int j = 0; j < stepStartTimes.Count; j++)
            {
                double start = stepStartTimes[j];
                // Breaking here is valid only because start times strictly increase: once one step
                // is at or past t, every later step is too. A step exactly at t adds nothing,
                // which matches its zero contribution at its own start.
                if (start >= t)
                    break;

                double rate = normalizedRates[j];
                // Example: rates [1, 0.5] starting at [0, 10], evaluated at t = 15, sum to
                // 1·Pwd(15) − 0.5·Pwd(5).
                double rateChange = rate - previousRate;
                previousRate = rate;

                sum += rateChange * ConstantRatePressure(constantRatePwdLaplace, t - start, cache);
            }

            // An evaluation time equal to the first start gets 0, because no step lies strictly
            // before it.
            deltaP[n] = sum;
        }

        return deltaP;
    }

    /// <summary>
    /// Dimensionless rate at each evaluation time for a history of step changes in normalized pressure.
    /// </summary>
    /// <remarks>
    /// At index <c>n</c> the contributing sum takes the history strictly before that time, each step's
    /// pressure being that history's increment there. A step's time is the instant a new pressure is
    /// applied; its contribution is 0 at and before that instant.
    /// </remarks>
    /// <param name="constantRatePwdLaplace">
    /// The Laplace-space dimensionless pressure p̄<sub>wD</sub>(s) of a well producing at unit
    /// dimensionless rate. The caller produces this; this method converts it to the constant-pressure
    /// dimensionless rate and weights that.
    /// </param>
    /// <param name="stepStartTimes">
    /// [time] Dimensionless times at which the pressure changes.
    /// Must be finite, non-negative, and strictly increasing.
    /// </param>
    /// <param name="normalizedPressures">
    /// [pressure] The normalized pressure p<sub>wD</sub> during each step, starting with its change at
    /// <paramref name="stepStartTimes"/>[0].
    /// Must pair element-for-element with <paramref name="stepStartTimes"/> and be finite.
    /// </param>
    /// <param name="evaluationTimes">
    /// [time] Dimensionless times at which to return the rate.
    /// Each must be finite, and none less than the first element of <paramref name="stepStartTimes"/>.
    /// </param>
    /// <returns>
    /// [rate] Dimensionless rate at each evaluation time, elementwise with
    /// <paramref name="evaluationTimes"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="constantRatePwdLaplace"/>, either history sequence or the evaluation times are
    /// <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The histories are empty or do not pair element-for-element; a step start is non-finite, negative,
    /// or not after the previous one; or a step value is non-finite.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// An evaluation time is non-finite or before the first step.
    /// </exception>
    public static double[] RateResponse(
        Func<double, double> constantRatePwdLaplace,
        IReadOnlyList<double> stepStartTimes,
        IReadOnlyList<double> normalizedPressures,
        IReadOnlyList<double> evaluationTimes)
    {
        ArgumentNullException.ThrowIfNull(constantRatePwdLaplace);

        ValidateHistory(stepStartTimes, normalizedPressures, nameof(normalizedPressures));
        ValidateEvaluationTimes(evaluationTimes, stepStartTimes[0]);

        // This cache is separate from the pressure one, because the rate and pressure answers at
        // the same elapsed time differ.
        Dictionary<double, double> cache = new();
        double[] qD = new double[evaluationTimes.Count];

        for (int n = 0; n < evaluationTimes.Count; n++)
        {
            double t = evaluationTimes[n];
            double sum = 0d;

            // Σ over the pressure history strictly before t of Δp_j * q_D(t - tⱼ).
            // previousPressure carries the pressure across the overlap at tⱼ; 0 before the first step.
            double previousPressure = 0d;

            for (int j = 0; j < stepStartTimes.Count; j++)
            {
                double start = stepStartTimes[j];
                if (start >= t)
                    break;

                double pressure = normalizedPressures[j];
                double pressureChange = pressure - previousPressure;
                previousPressure = pressure;

                // Example: pressures [1, 3] starting at [0, 4], evaluated at t = 6, sum to 1·qD(6)
                // + 2·qD(2).
                sum += pressureChange * ConstantPressureRate(constantRatePwdLaplace, t - start, cache);
            }

            qD[n] = sum;
        }

        return qD;
    }

    private static double ConstantRatePressure(
        Func<double, double> constantRatePwdLaplace,
        double time,
        Dictionary<double, double> answers)
    {
        if (answers.TryGetValue(time, out double pwd))
            return pwd;

        pwd = Stehfest.Inverse(constantRatePwdLaplace, time, 14);

        // Once the cache is full, later answers are still computed and returned but not stored.
        // Results stay the same; only speed is affected.
        if (answers.Count < MaxHeldAnswers)
            answers[time] = pwd;

        return pwd;
    }

    private static double ConstantPressureRate(
        Func<double, double> constantRatePwdLaplace,
        double time,
        Dictionary<double, double> answers)
    {
        if (answers.TryGetValue(time, out double rate))
            return rate;

        rate = RatePressureEquivalence.DimensionlessRate(constantRatePwdLaplace, time);

        if (answers.Count < MaxHeldAnswers)
            answers[time] = rate;

        return rate;
    }

    private static void ValidateHistory(
        IReadOnlyList<double> stepStartTimes,
        IReadOnlyList<double> values,
        string valueParamName)
    {
        ArgumentNullException.ThrowIfNull(stepStartTimes);
        ArgumentNullException.ThrowIfNull(values);

        if (stepStartTimes.Count == 0)
            throw new ArgumentException("The history is empty.", nameof(stepStartTimes));

        if (stepStartTimes.Count != values.Count)
            throw new ArgumentException(
                $"The history holds {stepStartTimes.Count} start times and {values.Count} values; it needs one of each per step.",
                valueParamName);

        for (int i = 0; i < stepStartTimes.Count; i++)
        {
            double start = stepStartTimes[i];

            if (!double.IsFinite(start) || start < 0d)
                throw new ArgumentException(
                    $"Step {i} starts at {start}; it must be a finite, non-negative time.",
                    nameof(stepStartTimes));

            // The summation loops rely on this strict ordering to stop at the first start that is
            // not before t.
            if (i > 0 && start <= stepStartTimes[i - 1])
                throw new ArgumentException(
                    $"Step {i} starts at {start}, which is not after step {i - 1} at {stepStartTimes[i - 1]}; the start times must increase strictly.",
                    nameof(stepStartTimes));

            double value = values[i];
            if (!double.IsFinite(value))
                throw new ArgumentException(
                    $"Step {i} has the value {value}; it must be finite.",
                    valueParamName);
        }
    }

    /// <summary>
    /// Times equal to firstStart are allowed and give 0. An empty list passes and yields an empty
    /// result.
    /// </summary>
    private static void ValidateEvaluationTimes(
        IReadOnlyList<double> evaluationTimes,
        double firstStart)
    {
        ArgumentNullException.ThrowIfNull(evaluationTimes);

        for (int i = 0; i < evaluationTimes.Count; i++)
        {
            double t = evaluationTimes[i];
            if (!double.IsFinite(t))
                throw new ArgumentOutOfRangeException(
                    nameof(evaluationTimes), t, $"Evaluation time {i} is not finite.");

            if (t < firstStart)
                throw new ArgumentOutOfRangeException(
                    nameof(evaluationTimes), t,
                    $"Evaluation time {i} is before the first step, which starts at {firstStart}.");
        }
    }
}
