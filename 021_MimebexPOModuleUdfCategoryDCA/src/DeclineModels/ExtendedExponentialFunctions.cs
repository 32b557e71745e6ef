using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;

namespace Mimebex.PO.Module.Udf.Category.DCA.DeclineModels;

/// <summary>
/// Wrappers over ExtendedExponentialDecline. The constructor is called positionally in the
/// spreadsheet order (Qi, BetaL, BetaE, n), and the fit output follows the same order.
/// </summary>
public static class ExtendedExponentialFunctions {
    [ExcelUDF(
        UnicodeName = "PO.DCA.EEDM.Rate",
        Description = "Calculates production rate using Extended Exponential Decline Model (EEDM). Units of volume {L3} and time {T} must be consistent.")]
    [Memoized]
    public static double ExtendedExponentialDeclineRate(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Q0,
        [ExcelUDFParameter(UnicodeName = "BetaL", Description = "Late-time (terminal) decline constant, {1/T}.")] double betaL,
        [ExcelUDFParameter(UnicodeName = "BetaE", Description = "Early-time decline adjustment, {1/T}.")] double betaE,
        [ExcelUDFParameter(UnicodeName = "n", Description = "Time exponent controlling transition rate.")] double n,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time) {
        // The arguments are positional and all of type double, so any reordering here would still
        // compile while silently changing the model.
        var model = new ExtendedExponentialDecline(Q0, betaL, betaE, n);

        return model.Rate(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.EEDM.Prod",
        Description = "Calculates cumulative production using Extended Exponential Decline Model (EEDM). Units of volume {L3} and time {T} must be consistent.")]
    [Memoized]
    public static double ExtendedExponentialDeclineCumulative(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Q0,
        [ExcelUDFParameter(UnicodeName = "BetaL", Description = "Late-time (terminal) decline constant, {1/T}.")] double betaL,
        [ExcelUDFParameter(UnicodeName = "BetaE", Description = "Early-time decline adjustment, {1/T}.")] double betaE,
        [ExcelUDFParameter(UnicodeName = "n", Description = "Time exponent controlling transition rate.")] double n,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time) {
        var model = new ExtendedExponentialDecline(Q0, betaL, betaE, n);

        return model.Cumulative(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.EEDM.Time",
        Description = "Time to reach an economic rate limit for Extended Exponential Decline Model (EEDM), {T}.")]
    [Memoized]
    public static double ExtendedExponentialDeclineTime(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Q0,
        [ExcelUDFParameter(UnicodeName = "BetaL", Description = "Late-time (terminal) decline constant, {1/T}.")] double betaL,
        [ExcelUDFParameter(UnicodeName = "BetaE", Description = "Early-time decline adjustment, {1/T}.")] double betaE,
        [ExcelUDFParameter(UnicodeName = "n", Description = "Time exponent controlling transition rate.")] double n,
        [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate) {
        var model = new ExtendedExponentialDecline(Q0, betaL, betaE, n);

        return model.TimeToReachRate(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.EEDM.EUR",
        Description = "Estimated Ultimate Recovery (EUR) to an economic rate limit for Extended Exponential Decline Model (EEDM), {L3}. Returns cumulative production until the rate reaches the economic limit; with Q_econ 0 or less, the terminal-decline estimate Q0/BetaL.")]
    [Memoized]
    public static double ExtendedExponentialDeclineEUR(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Q0,
        [ExcelUDFParameter(UnicodeName = "BetaL", Description = "Late-time (terminal) decline constant, {1/T}.")] double betaL,
        [ExcelUDFParameter(UnicodeName = "BetaE", Description = "Early-time decline adjustment, {1/T}.")] double betaE,
        [ExcelUDFParameter(UnicodeName = "n", Description = "Time exponent controlling transition rate.")] double n,
        [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit; 0 or less gives the terminal-decline estimate Q0/BetaL, {L3/T}.")] double econRate) {
        var model = new ExtendedExponentialDecline(Q0, betaL, betaE, n);

        // The negated comparison is deliberate. NaN fails every comparison, so a NaN limit joins
        // zero and negative limits on the rate-free branch instead of reaching
        // UltimateByRateLimit.
        if (!(econRate > 0.0)) {
            // Per the function's description, this is Q0/BetaL. For example, Q0=100 per day with
            // BetaL=0.01 per day gives 10,000 volume units. As BetaL approaches zero, this
            // estimate grows without bound.
            return model.EUR();
        }

        // Only strictly positive limits reach this call.
        return model.UltimateByRateLimit(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.EEDM.Fit",
        Description = "Fit Extended Exponential Decline Model (EEDM) to rate-time data and return parameters as a column array (Q0, BetaL, BetaE, n).")]
    [Memoized]
    public static double[] ExtendedExponentialDeclineFitParameters(
        [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate) {
        var fit = ExtendedExponentialFitter.Fit(time, rate);

        // The order matches the Qi, BetaL, BetaE, n parameters of the other EEDM functions, so the
        // returned column can feed them directly.
        return new double[] { fit.Q0, fit.BetaL, fit.BetaE, fit.N };
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.EEDM.WFit",
        Description = "Weighted fit of Extended Exponential Decline Model (EEDM) to rate-time data and return parameters as a column array (Q0, BetaL, BetaE, n).")]
    [Memoized]
    public static double[] ExtendedExponentialDeclineWeightedFitParameters(
        [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate,
        [ExcelUDFParameter(UnicodeName = "weights", Description = "Per-sample weights (range or array), same length as inputs.")] double[] weights) {
        // Weights must line up one-to-one with times and rates.
        var fit = ExtendedExponentialFitter.Fit(time, rate, weights);

        return new double[] { fit.Q0, fit.BetaL, fit.BetaE, fit.N };
    }
    
    [ExcelUDF(
        UnicodeName = "PO.DCA.EEDM.D",
        Description = "Calculates instantaneous decline rate D(t) for Extended Exponential Decline Model (EEDM), {1/T}. Computed analytically.")]
    [Memoized]
    public static double ExtendedExponentialDeclineRate_D(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Q0,
        [ExcelUDFParameter(UnicodeName = "BetaL", Description = "Late-time (terminal) decline constant, {1/T}.")] double betaL,
        [ExcelUDFParameter(UnicodeName = "BetaE", Description = "Early-time decline adjustment, {1/T}.")] double betaE,
        [ExcelUDFParameter(UnicodeName = "n", Description = "Time exponent controlling transition rate.")] double n,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time) {
        var model = new ExtendedExponentialDecline(Q0, betaL, betaE, n);

        // BetaL and BetaE are in 1/T, so they must come from a fit on the same time unit as time.
        // This D is described as computed analytically, unlike the Arps and Duong versions.
        return model.DeclineRate(time);
    }
}
