namespace Mimebex.Engineering.PTA.TestTypes;

/// <summary>
///     One observation in the multi-rate analysis series.
/// </summary>
/// <param name="TimeHours">Observation time (hours).</param>
/// <param name="DeltaP">ΔPressure against the initial pressure (psi).</param>
/// <param name="CurrentRate">Active rate at the observation (STB/d).</param>
/// <param name="RateNormalizedDeltaP">ΔP / active rate (psi per STB/d).</param>
/// <param name="OdehJonesCoordinate">Cumulative log10 superposition sum (Odeh–Jones derivative coordinate).</param>
/// <param name="SuperpositionTimeHours">Superposition time in hours (exp of the natural-log sum).</param>
/// <param name="BourdetOnSuperpositionTime">
///     Bourdet derivative of rate-normalized ΔP w.r.t. superposition time; null when no derivative
///     value is found for this point.
/// </param>
public readonly record struct MultiRateAnalysisPoint(
    double TimeHours,
    double DeltaP,
    double CurrentRate,
    double RateNormalizedDeltaP,
    double OdehJonesCoordinate,
    double SuperpositionTimeHours,
    double? BourdetOnSuperpositionTime);

/// <summary>
///     Multi-rate observation series plus display units.
/// </summary>
/// <param name="SmoothingL">Bourdet smoothing L used for the derivative.</param>
/// <param name="TimeUnit">Time axis label (canonical input is hours).</param>
/// <param name="PressureUnit">ΔP and derivative label.</param>
/// <param name="RateUnit">Rate label.</param>
/// <param name="RateNormalizedPressureUnit">Rate-normalized ΔP label.</param>
/// <param name="Points">Series points.</param>
public readonly record struct MultiRateAnalysisSeries(
    double SmoothingL,
    string TimeUnit,
    string PressureUnit,
    string RateUnit,
    string RateNormalizedPressureUnit,
    MultiRateAnalysisPoint[] Points)
{
    /// <summary>Number of observations.</summary>
    public int Count => Points.Length;
}

/// <summary>
///     Multi-rate observation preprocessing and log–log derivative series.
///     Canonical input: hours, psi, STB/d. This type only derives coordinates and derivatives.
/// </summary>
public static class MultiRateTest
{
    /// <summary>Default Bourdet smoothing L.</summary>
    public const double DefaultSmoothingL = 0.1;

    /// <summary>Default pressure unit for ΔP and the derivative.</summary>
    public const string DefaultPressureUnit = "psi";

    /// <summary>Default rate unit for constant-rate segments.</summary>
    public const string DefaultRateUnit = "STB/d";

    /// <summary>Default label for ΔP normalized by the current rate.</summary>
    public const string DefaultRateNormalizedPressureUnit = "psi/(STB/d)";

    /// <summary>Canonical time axis label: hours.</summary>
    public const string DefaultTimeUnit = "h";

    /// <summary>
    ///     Analyze a multi-rate observation series: rate-normalized ΔP, Odeh–Jones and
    ///     superposition time coordinates, and Bourdet derivative wrt superposition time.
    /// </summary>
    /// <param name="observationTimes">Observation times (hours), ascending.</param>
    /// <param name="deltaPressures">Pressure change against the initial pressure (psi), same length.</param>
    /// <param name="rateHistory">Rate history sorted by ascending start time (non-overlapping).</param>
    /// <param name="smoothingL">Bourdet L; 0 = point-to-point.</param>
    /// <returns>Observation series with display units.</returns>
    public static MultiRateAnalysisSeries Analyze(
        double[] observationTimes,
        double[] deltaPressures,
        RatePeriod[] rateHistory,
        double smoothingL = DefaultSmoothingL)
    {
        ValidateObservations(observationTimes, deltaPressures);
        ValidateRateHistory(rateHistory);
        ValidateSmoothing(smoothingL);
        // This check runs after validation so null, empty and mismatched inputs report their own
        // errors first.
        if (observationTimes.Length < 3)
            throw new ArgumentException("At least 3 observation points are required for the Bourdet derivative.",
                nameof(observationTimes));

        var n = observationTimes.Length;
        var normalized = new double[n];
        var superposition = new double[n];
        var log10Superposition = new double[n];
        var currentRates = new double[n];
        var points = new MultiRateAnalysisPoint[n];

        for (var i = 0; i < n; i++)
        {
            var t = observationTimes[i];
            Mimebex.Engineering.Core.Validation.TimeBounds.Hours.Validate(t);
            var rate = CurrentRate(t, rateHistory);
            // CurrentRate returns 0 both before the first period and during a zero-rate period. An
            // observation earlier than the first rate start therefore fails here, not with the "no
            // rate period active" error.
            if (rate == 0d)
                throw new ArgumentException(
                    "Active rate at an observation is zero; rate-normalized ΔP is undefined.", nameof(rateHistory));
            currentRates[i] = rate;
            normalized[i] = deltaPressures[i] / rate;
            log10Superposition[i] = OdehJonesCoordinate(t, rateHistory);
            superposition[i] = SuperpositionTime(t, rateHistory);
        }

        // The derivative is taken against superposition time in hours (the exp of the natural-log
        // sum), not against the Odeh–Jones log10 coordinate.
        var derivative =
            Mimebex.Engineering.PTA.Buildup.BourdetDerivative.CalculateDrawdown(superposition, normalized, smoothingL);

        // Look up the derivative at each observation's superposition time; null where none is found.
        var map = new BourdetLookup(derivative);
        for (var i = 0; i < n; i++)
        {
            var d = map.Find(superposition[i]);
            points[i] = new MultiRateAnalysisPoint(
                observationTimes[i], deltaPressures[i], currentRates[i], normalized[i], log10Superposition[i],
                superposition[i], d);
        }

        // No unit conversion is done, so inputs must already be in hours, psi and STB/d for these
        // labels to hold.
        return new MultiRateAnalysisSeries(smoothingL, DefaultTimeUnit, DefaultPressureUnit, DefaultRateUnit,
            DefaultRateNormalizedPressureUnit, points);
    }

    /// <summary>
    ///     Current rate at <paramref name="time" />: the last period by ascending start time whose
    ///     start is ≤ <paramref name="time" />; 0 before the first period.
    /// </summary>
    /// <param name="time">Time (hours).</param>
    /// <param name="rateHistory">Rate history sorted by ascending start time.</param>
    /// <returns>Active rate (STB/d).</returns>
    public static double CurrentRate(double time, RatePeriod[] rateHistory)
    {
        // The method validates its own inputs because it is public. When called from Analyze, the
        // history is validated again for each observation.
        ValidateRateHistory(rateHistory);
        Mimebex.Engineering.Core.Validation.TimeBounds.Hours.Validate(time);

        var rate = 0d;
        for (var i = 0; i < rateHistory.Length; i++)
        {
            // This relies on ascending starts. A period starting exactly at time counts as active
            // because the comparison is strict.
            if (rateHistory[i].StartTimeHours > time) break;
            rate = rateHistory[i].RateStbPerDay;
        }

        return rate;
    }

    /// <summary>
    ///     Odeh–Jones superposition derivative coordinate: the rate-change-weighted sum of log10
    ///     time differences for every rate period active at <paramref name="time" />.
    /// </summary>
    /// <param name="time">Observation time (hours).</param>
    /// <param name="rateHistory">Rate history sorted by ascending start time.</param>
    /// <returns>Dimensionless derivative coordinate (log10 superposition time).</returns>
    public static double OdehJonesCoordinate(double time, RatePeriod[] rateHistory) =>
        SuperpositionLogSum(time, rateHistory, true);

    /// <summary>
    ///     Superposition time in hours:
    ///     tSuperposition = exp(Σ [(Q(i) - Q(i-1)) / Q(active)] * ln(t - t(i))).
    /// </summary>
    /// <param name="time">Observation time (hours).</param>
    /// <param name="rateHistory">Rate history sorted by ascending start time.</param>
    /// <returns>Superposition time (hours).</returns>
    public static double SuperpositionTime(double time, RatePeriod[] rateHistory) =>
        Math.Exp(SuperpositionLogSum(time, rateHistory, false));

    /// <summary>
    ///     Bourdet's superposition time function:
    ///     ln(t - t(active)) + Σ [(Q(i) - Q(i-1)) * ln(t - t(i))] / (Q(active) - Q(previous))
    ///     over the periods before the active one. For a single active period it is ln(t - t(0));
    ///     throws when the active rate equals the previous rate.
    /// </summary>
    /// <param name="time">Observation time (hours).</param>
    /// <param name="rateHistory">Rate history sorted by ascending start time.</param>
    /// <returns>Superposition time function value.</returns>
    public static double BourdetSuperpositionTime(double time, RatePeriod[] rateHistory)
    {
        ValidateRateHistory(rateHistory);
        Mimebex.Engineering.Core.Validation.TimeBounds.Hours.Validate(time);

        var active = -1;
        for (var i = 0; i < rateHistory.Length; i++)
        {
            if (rateHistory[i].StartTimeHours > time) break;
            active = i;
        }

        if (active < 0)
            throw new ArgumentException("No rate period is active at the observation time.", nameof(rateHistory));
        var activePeriod = rateHistory[active];
        var dtActive = time - activePeriod.StartTimeHours;
        // Unlike SuperpositionLogSum, a period starting exactly at the observation time is
        // rejected here rather than skipped.
        if (dtActive <= 0)
            throw new ArgumentException(
                "Observation time must be strictly after the active rate period starts.", nameof(time));

        // With one period the rate never enters the result, so even a zero rate is accepted here.
        if (active == 0)
            return Math.Log(dtActive);

        var qActive = activePeriod.RateStbPerDay;
        var qPrev = rateHistory[active - 1].RateStbPerDay;
        // Equal rates would make the divisor in the return zero.
        if (qActive == qPrev)
            throw new ArgumentException(
                "The active rate must differ from the previous rate for the Bourdet superposition time.",
                nameof(rateHistory));

        // The active period is left out of this loop. Its log term is added once in the return
        // with unit weight, while the earlier terms are scaled by 1 / (qActive − qPrev). Example:
        // (0 h, 100) and (10 h, 200) at t = 20 h give ln 10 + 100·ln 20 / 100 = ln 200 ≈ 5.298.
        var cumulative = 0d;
        var previousRate = 0d;
        for (var i = 0; i < active; i++)
        {
            var q = rateHistory[i].RateStbPerDay;
            var dt = time - rateHistory[i].StartTimeHours;
            if (dt <= 0)
                throw new ArgumentException(
                    "Observation time must be strictly after each contributing rate start for the log term.",
                    nameof(rateHistory));
            cumulative += (q - previousRate) * Math.Log(dt);
            previousRate = q;
        }

        return Math.Log(dtActive) + cumulative / (qActive - qPrev);
    }

    /// <summary>ΔP divided by <paramref name="rate" />.</summary>
    /// <param name="deltaP">ΔPressure (psi).</param>
    /// <param name="rate">Rate (STB/d), must be non-zero.</param>
    /// <returns>ΔP per unit rate (psi per STB/d).</returns>
    public static double RateNormalizedDeltaP(double deltaP, double rate)
    {
        // Only an exact zero is rejected. Very small rates pass and give very large results.
        if (rate == 0d)
            throw new ArgumentException("Rate must be non-zero for rate-normalized ΔP.", nameof(rate));

        return deltaP / rate;
    }

    /// <summary>
    ///     Validate rate history: finite, non-negative start times, sorted by ascending start time
    ///     and no duplicate starts (strictly increasing start times).
    /// </summary>
    /// <param name="rateHistory">Rate history to validate.</param>
    public static void ValidateRateHistory(RatePeriod[] rateHistory)
    {
        ArgumentNullException.ThrowIfNull(rateHistory);
        if (rateHistory.Length == 0)
            throw new ArgumentException("Rate history is empty.", nameof(rateHistory));

        for (var i = 0; i < rateHistory.Length; i++)
        {
            var period = rateHistory[i];
            // Non-finite values are rejected before the ordering checks because any comparison
            // with NaN is false, which would let NaN pass as sorted.
            if (double.IsNaN(period.StartTimeHours) || double.IsNaN(period.RateStbPerDay) ||
                double.IsInfinity(period.StartTimeHours) || double.IsInfinity(period.RateStbPerDay))
                throw new ArgumentException("Rate history contains non-finite start time or rate.", nameof(rateHistory));

            if (period.StartTimeHours < 0d)
                throw new ArgumentException("Rate history start times must be non-negative.", nameof(rateHistory));

            // The first period has no predecessor to compare with.
            if (i <= 0) continue;

            var previousStart = rateHistory[i - 1].StartTimeHours;
            if (period.StartTimeHours < previousStart)
                throw new ArgumentException("Rate history must be sorted by ascending start time.",
                    nameof(rateHistory));

            // Strictly increasing starts mean at most one period can start exactly at a given
            // time. SuperpositionLogSum relies on this, since only its last active period may have
            // dt = 0.
            if (period.StartTimeHours == previousStart)
                throw new ArgumentException("Rate history has overlapping or duplicate start times.",
                    nameof(rateHistory));
        }
    }

    // Active-rate sum: for periods active at the observation, the last is the "active" one.
    // Σ [(q_i - q_prev) / q_active] * log(t - t(i)) over active periods;
    // base-10 for the Odeh–Jones coordinate, natural log for the superposition time.
    private static double SuperpositionLogSum(double time, RatePeriod[] rateHistory, bool useLog10)
    {
        ValidateRateHistory(rateHistory);
        Mimebex.Engineering.Core.Validation.TimeBounds.Hours.Validate(time);

        // active counts the periods whose start is ≤ time. The last active period is at index
        // active − 1, unlike the −1 sentinel index used in BourdetSuperpositionTime.
        var active = 0;
        for (var i = 0; i < rateHistory.Length; i++)
        {
            if (rateHistory[i].StartTimeHours > time) break;
            active = i + 1;
        }

        if (active == 0)
            throw new ArgumentException(
                "No rate period is active at the observation time.", nameof(rateHistory));

        var activeRate = rateHistory[active - 1].RateStbPerDay;
        // activeRate is the divisor of every weight below.
        if (activeRate == 0d)
            throw new ArgumentException(
                "Active rate at the observation is zero; superposition time is undefined.", nameof(rateHistory));

        var logSum = 0d;
        // previousRate starts at zero, so the first period's weight is its full rate. Example:
        // periods (0 h, 100) and (10 h, 200) at t = 20 h give 100/200·ln 20 + 100/200·ln 10 =
        // 0.5·ln 200, so the superposition time is √200 ≈ 14.14 h and the Odeh–Jones coordinate is
        // 0.5·log10 200 ≈ 1.151.
        var previousRate = 0d;
        for (var i = 0; i < active; i++)
        {
            var rate = rateHistory[i].RateStbPerDay;
            var start = rateHistory[i].StartTimeHours;
            var dt = time - start;
            if (dt <= 0d)
            {
                // Only the final active period of a multi-period history may start exactly at the
                // observation time; it is skipped. Any other period with dt ≤ 0 is rejected.
                if (i != active - 1 || active <= 1)
                    throw new ArgumentException(
                        "Observation time must be strictly after each contributing rate start for the log term.",
                        nameof(rateHistory));
                continue;
            }

            var weight = rate - previousRate;
            // When every active period contributes, the weights telescope to q_active / q_active =
            // 1. For a single period starting at 2 h and observed at 5 h, the superposition time
            // is therefore exactly 3 h.
            logSum += weight / activeRate * (useLog10 ? Math.Log10(dt) : Math.Log(dt));
            previousRate = rate;
        }

        return logSum;
    }

    private static void ValidateObservations(double[] observationTimes, double[] deltaPressures)
    {
        ArgumentNullException.ThrowIfNull(observationTimes);
        ArgumentNullException.ThrowIfNull(deltaPressures);
        if (observationTimes.Length == 0)
            throw new ArgumentException("Observation series is empty.", nameof(observationTimes));
        if (observationTimes.Length != deltaPressures.Length)
            throw new ArgumentException("Observation times and delta-pressure arrays must have equal length.",
                nameof(deltaPressures));
        // Equal consecutive times pass; only a decrease is rejected.
        for (var i = 1; i < observationTimes.Length; i++)
            if (observationTimes[i] < observationTimes[i - 1])
                throw new ArgumentException("Observation times must be sorted in ascending order.",
                    nameof(observationTimes));
    }

    private static void ValidateSmoothing(double smoothingL)
    {
        if (smoothingL < 0d)
            throw new ArgumentOutOfRangeException(nameof(smoothingL), smoothingL,
                "Smoothing L must be non-negative.");
    }
}
