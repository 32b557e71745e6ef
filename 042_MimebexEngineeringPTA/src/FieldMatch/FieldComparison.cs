using Mimebex.Engineering.PTA.Diagnostics;

namespace Mimebex.Engineering.PTA.FieldMatch;

/// <summary>Compares computed pressure histories with observed pressure history.</summary>
public static class FieldComparison
{
    /// <summary>The largest relative gap between two times that is still treated as the same instant.
    /// Recorder clocks and regenerated model grids rarely share a bit pattern, so exact equality
    /// would discard every observation that was merely timed on a different grid.</summary>
    public const double TimeMatchTolerance = 1e-6;

    /// <summary>
    /// Compares computed and observed pressure change by matching sample times.
    /// </summary>
    /// <param name="timesHours">Event times at which the computed history is known.</param>
    /// <param name="calculatedDeltaP">Computed pressure changes paired with
    /// <paramref name="timesHours"/>.</param>
    /// <param name="measured">Pressure observations keyed by time.</param>
    /// <returns>The residuals and unmatched observations.</returns>
    /// <remarks>
    /// Every measured time that has a computed value becomes a residual. A measured time with no
    /// computed value is reported as unmatched instead: silently dropping it would let an
    /// observation disappear from the objective merely because its timestamp fell outside the
    /// computed horizon. Residuals are not weighted here; the caller applies the observation and
    /// series weights.
    /// </remarks>
    /// <exception cref="ArgumentNullException"><paramref name="timesHours"/>, <paramref name="calculatedDeltaP"/>
    /// or <paramref name="measured"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">The number of time values differs from the number of
    /// computed pressure changes.</exception>
    public static ComparisonResult CompareDeltaP(IReadOnlyList<double> timesHours, IReadOnlyList<double> calculatedDeltaP, IReadOnlyList<PressureObservation> measured)
    {
        ArgumentNullException.ThrowIfNull(timesHours);
        ArgumentNullException.ThrowIfNull(calculatedDeltaP);
        ArgumentNullException.ThrowIfNull(measured);
        if (timesHours.Count != calculatedDeltaP.Count)
            throw new ArgumentException(
                "Calculated times and ΔP arrays must have the same length.",
                nameof(calculatedDeltaP));

        // The builder is told how many lookups it will make, not how many computed times there
        // are: above 64 observations it indexes the computed times once, below that it scans them.
        // The series name goes into every residual and unmatched record.
        var builder = new ResidualBuilder("DeltaP", timesHours, measured.Count);
        foreach (var observation in measured)
            builder.Add(observation.TimeHours, observation.Weight, "DeltaP", observation.DeltaP, calculatedDeltaP);

        return builder.Build();
    }

    /// <summary>
    /// Compares computed and observed absolute pressure by matching sample times.
    /// </summary>
    /// <param name="timesHours">Event times at which the computed history is known.</param>
    /// <param name="calculatedPressure">Computed absolute pressures paired with
    /// <paramref name="timesHours"/>.</param>
    /// <param name="measured">Pressure observations keyed by time.</param>
    /// <returns>The residuals and unmatched observations.</returns>
    /// <remarks>
    /// Every measured time that has a computed value becomes a residual. A measured time with no
    /// computed value is reported as unmatched instead: silently dropping it would let an
    /// observation disappear from the objective merely because its timestamp fell outside the
    /// computed horizon. Residuals are not weighted here; the caller applies the observation and
    /// series weights.
    /// </remarks>
    /// <exception cref="ArgumentNullException"><paramref name="timesHours"/>, <paramref name="calculatedPressure"/>
    /// or <paramref name="measured"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">The number of time values differs from the number of
    /// computed pressures.</exception>
    public static ComparisonResult CompareAbsolutePressure(IReadOnlyList<double> timesHours, IReadOnlyList<double> calculatedPressure, IReadOnlyList<PressureObservation> measured)
    {
        ArgumentNullException.ThrowIfNull(timesHours);
        ArgumentNullException.ThrowIfNull(calculatedPressure);
        ArgumentNullException.ThrowIfNull(measured);
        if (timesHours.Count != calculatedPressure.Count)
            throw new ArgumentException(
                "Calculated times and pressure arrays must have the same length.",
                nameof(calculatedPressure));

        // Same matching as the pressure-change comparison. An observation with no absolute
        // pressure is skipped, not reported as unmatched.
        var builder = new ResidualBuilder("AbsolutePressure", timesHours, measured.Count);
        foreach (var observation in measured)
            builder.Add(observation.TimeHours, observation.Weight, "AbsolutePressure", observation.AbsolutePressure, calculatedPressure);

        return builder.Build();
    }

    /// <summary>
    /// Compares computed and observed surface rate by matching sample times.
    /// </summary>
    /// <param name="timesHours">Event times at which the computed history is known.</param>
    /// <param name="calculatedRates">Computed rates paired with <paramref name="timesHours"/>.</param>
    /// <param name="measured">Rate observations keyed by time.</param>
    /// <returns>The residuals and unmatched observations.</returns>
    /// <remarks>
    /// Every measured time that has a computed value becomes a residual. A measured time with no
    /// computed value is reported as unmatched instead: silently dropping it would let an
    /// observation disappear from the objective merely because its timestamp fell outside the
    /// computed horizon. Residuals are not weighted here; the caller applies the observation and
    /// series weights.
    /// </remarks>
    /// <exception cref="ArgumentNullException"><paramref name="timesHours"/>, <paramref name="calculatedRates"/>
    /// or <paramref name="measured"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">The number of time values differs from the number of
    /// computed rates.</exception>
    public static ComparisonResult CompareRate(IReadOnlyList<double> timesHours, IReadOnlyList<double> calculatedRates, IReadOnlyList<RateObservation> measured)
    {
        ArgumentNullException.ThrowIfNull(timesHours);
        ArgumentNullException.ThrowIfNull(calculatedRates);
        ArgumentNullException.ThrowIfNull(measured);
        if (timesHours.Count != calculatedRates.Count)
            throw new ArgumentException(
                "Calculated times and rate arrays must have the same length.",
                nameof(calculatedRates));

        // An observation with a null rate leaves no trace in the result, neither residual nor
        // unmatched entry.
        var builder = new ResidualBuilder("Rate", timesHours, measured.Count);
        foreach (var observation in measured)
            builder.Add(observation.TimeHours, observation.Weight, "Rate", observation.Rate, calculatedRates);

        return builder.Build();
    }

    /// <summary>
    /// Compares a wellbore model with a measured pressure table.
    /// </summary>
    /// <param name="model">The wellbore model used to compute pressure values.</param>
    /// <param name="rate">The surface rate used when computing pressure change at each measured
    /// time.</param>
    /// <param name="measured">The measured pressure records to compare against the model.</param>
    /// <returns>The residuals and unmatched observations.</returns>
    /// <remarks>
    /// The model is evaluated at each measured time that carries a pressure change —
    /// <c>model.PressureDrop(obs.TimeHours, rate)</c>. A measured time that already matches an
    /// accepted time within the matching tolerance is not evaluated again, so the computed series
    /// holds one value per distinct time.
    /// </remarks>
    /// <exception cref="ArgumentNullException"><paramref name="model"/> or
    /// <paramref name="measured"/> is <see langword="null"/>.</exception>
    public static ComparisonResult CompareDeltaP(Mimebex.Engineering.PTA.Models.PtaModelBase model, double rate, IReadOnlyList<PressureObservation> measured)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(measured);

        var times = new List<double>(measured.Count);
        var calculated = new List<double>(measured.Count);
        var duplicates = TimeMatchIndex.OverDeltaP(measured);
        // The accepted flags are only needed when a duplicate index exists. Without one,
        // duplicates are found by scanning the times already kept.
        var accepted = duplicates is null ? null : new bool[measured.Count];
        for (int i = 0; i < measured.Count; i++)
        {
            var observation = measured[i];
            // An observation without a pressure change is ignored by the comparison anyway, so the
            // model is not evaluated for it.
            if (observation.DeltaP is null) continue;
            double t = observation.TimeHours;

            if (accepted is null)
            {
                // A time already kept within tolerance is skipped. The comparison matches every
                // observation at that instant to the first computed value, so a second evaluation
                // would only cost a model call.
                if (IndexOfTime(times, t) >= 0)
                    continue;
            }
            else if (duplicates!.HasAcceptedMatch(t, accepted))
            {
                continue;
            }
            else
            {
                // Only kept observations are flagged, so a later duplicate is tested against times
                // that actually reached the computed series.
                accepted[i] = true;
            }

            times.Add(t);
            // The times and computed values grow together and stay the same length, which the
            // comparison below requires.
            calculated.Add(model.PressureDrop(t, rate));
        }

        // The full measured list is passed, not the filtered one: observations without a pressure
        // change are skipped there, and every kept time finds its own value.
        return CompareDeltaP(
            times.ToArray(), calculated.ToArray(), measured);
    }

    /// <summary>
    /// Compares a log-log diagnostic series with a measured pressure table.
    /// </summary>
    /// <param name="calculated">The calculated log-log diagnostic series to compare against the measured pressure data.</param>
    /// <param name="measured">The measured pressure data to compare against the calculated series.</param>
    /// <returns>The residuals and unmatched observations.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="measured"/> is <see langword="null"/>.</exception>
    public static ComparisonResult CompareDeltaP(LogLogDiagnosticSeries calculated, IReadOnlyList<PressureObservation> measured)
    {
        ArgumentNullException.ThrowIfNull(measured);
        var times = calculated.Points.Select(p => p.Time).ToArray();
        var pressures = calculated.Points.Select(p => p.DeltaP).ToArray();
        return CompareDeltaP(times, pressures, measured);
    }

    /// <summary>
    /// Compares a wellbore model with a measured injection-response table.
    /// </summary>
    /// <param name="calculated">Computed step-rate response.</param>
    /// <param name="measured">Measured pressure observations keyed to time.</param>
    /// <returns>Residual and unmatched-observation diagnostics for the supplied comparison.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="measured"/> is <see langword="null"/>.</exception>
    public static ComparisonResult CompareDeltaP(
        Mimebex.Engineering.PTA.TestTypes.InjectionResponseSeries calculated,
        IReadOnlyList<PressureObservation> measured)
    {
        ArgumentNullException.ThrowIfNull(measured);
        var times = calculated.Points.Select(p => p.TimeHours).ToArray();
        var pressures = calculated.Points.Select(p => p.DeltaP).ToArray();
        return CompareDeltaP(times, pressures, measured);
    }

    /// <summary>
    /// Compares a wellbore model with a measured falloff-response table.
    /// </summary>
    /// <param name="calculated">Computed falloff-response series.</param>
    /// <param name="measured">Measured pressure observations keyed to shut-in time.</param>
    /// <returns>Residual and unmatched-observation diagnostics for the supplied comparison.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="measured"/> is <see langword="null"/>.</exception>
    public static ComparisonResult CompareDeltaP(
        Mimebex.Engineering.PTA.TestTypes.FalloffResponseSeries calculated,
        IReadOnlyList<PressureObservation> measured)
    {
        ArgumentNullException.ThrowIfNull(measured);
        var times = calculated.Points.Select(p => p.ShutInTimeHours).ToArray();
        var pressures = calculated.Points.Select(p => p.DeltaP).ToArray();
        return CompareDeltaP(times, pressures, measured);
    }

    /// <summary>Compares a wellbore model with a measured multi-rate table.</summary>
    public static ComparisonResult CompareDeltaP(Mimebex.Engineering.PTA.TestTypes.MultiRateAnalysisSeries calculated,
        IReadOnlyList<PressureObservation> measured)
    {
        ArgumentNullException.ThrowIfNull(measured);
        var times = calculated.Points.Select(p => p.TimeHours).ToArray();
        var pressures = calculated.Points.Select(p => p.DeltaP).ToArray();
        return CompareDeltaP(times, pressures, measured);
    }

    /// <summary>
    /// Applies statistical weights to the supplied match statistics and combines them into an objective function.
    /// </summary>
    /// <param name="weighted">A dictionary mapping <see cref="Mimebex.Engineering.PTA.FieldMatch.ComparisonResult"/> instances to statistical weight factors,
    /// used to scale their contributions to the final objective function.</param>
    /// <returns>The total weighted objective function value derived from all provided match statistics and their corresponding weights.</returns>
    /// <exception cref="ArgumentOutOfRangeException">A weight is NaN, infinite or negative: it would otherwise carry the fault into
    /// the value a regression optimizes.</exception>
    public static double WeightedObjective(IReadOnlyDictionary<ComparisonResult, double> weighted)
    {
        ArgumentNullException.ThrowIfNull(weighted);
        double total = 0;
        foreach (var (comparison, weight) in weighted)
        {
            // Weights are checked as they are summed, so one bad weight throws even after valid
            // entries, and no partial total is returned.
            if (!double.IsFinite(weight) || weight < 0)
                throw new ArgumentOutOfRangeException(
                    nameof(weighted), weight, "Series weight must be finite and non-negative.");
            // A zero weight drops that series from the objective. Example: weights 2 and 0.5 on
            // objectives 3 and 10 give 2×3 + 0.5×10 = 11.
            total += weight * comparison.WeightedObjective;
        }

        return total;
    }

    private static int IndexOfTime(IReadOnlyList<double> times, double timeHours)
    {
        // The first time within tolerance wins, not the nearest, so two computed times closer than
        // the tolerance both answer to the earlier one.
        for (int i = 0; i < times.Count; i++)
        {
            // An exact timestamp match can easily miss if the calculated and measured times are not generated on the same grid, even if they correspond to the same event. A relative tolerance lets such times match, while still keeping a measurement from matching a calculated time that is not close to it.
            double scale = Math.Max(Math.Abs(times[i]), Math.Abs(timeHours));
            // When both times are zero there is nothing to scale by, and the pair counts as a
            // match. Example: 100 h and 100.00005 h differ by 5e-5, under 1e-6 × 100.00005 ≈ 1e-4,
            // so they match. 0.001 h and 0.0010000011 h differ by 1.1e-9, just over the allowed
            // 1.0000011e-9, so they do not.
            if (scale == 0 || Math.Abs(times[i] - timeHours) <= TimeMatchTolerance * scale)
                return i;
        }

        return -1;
    }

    private sealed class ResidualBuilder
    {
        private readonly string _series;
        private readonly IReadOnlyList<double> _times;
        private readonly List<Residual> _residuals;
        private readonly List<UnmatchedObservation> _unmatched;
        private readonly TimeMatchIndex? _index;

        public ResidualBuilder(string series, IReadOnlyList<double> times, int lookups)
        {
            _series = series;
            _times = times;
            _residuals = new List<Residual>();
            _unmatched = new List<UnmatchedObservation>();
            // Small comparisons scan the computed times for each observation. Past 64 lookups, one
            // index is built over the same times instead.
            _index = lookups > 64 ? TimeMatchIndex.Over(_times) : null;
        }

        public void Add(double timeHours, double weight, string property, double? measured, IReadOnlyList<double> calculated)
        {
            // A missing value for this property means the observation takes no part in this
            // series: it yields neither a residual nor an unmatched entry.
            if (measured is not double value) return;

            int i = _index?.Find(timeHours) ?? IndexOfTime(_times, timeHours);
            if (i < 0)
            {
                _unmatched.Add(new UnmatchedObservation(
                    _series, property, timeHours, value, "No calculated sample at this time."));
                return;
            }
            // The computed values may be shorter than the times they are matched on. An index past
            // their end is reported as unmatched instead of read out of range.
            if (i >= calculated.Count)
            {
                _unmatched.Add(new UnmatchedObservation(
                    _series, property, timeHours, value,
                    "The calculated result reports no '" + property + "' at this sample."));
                return;
            }

            // The weight is carried on the residual, not applied to it.
            _residuals.Add(new Residual(
                _series, property, timeHours, value, calculated[i], weight));
        }

        public ComparisonResult Build() => new ComparisonResult(_residuals, _unmatched);
    }
}
