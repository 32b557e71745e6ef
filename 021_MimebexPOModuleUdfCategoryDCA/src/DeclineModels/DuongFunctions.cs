using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;

namespace Mimebex.PO.Module.Udf.Category.DCA.DeclineModels;

/// <summary>
/// Wrappers over DuongDecline. Each call builds its own model from the arguments, so no instance is
/// shared between calls.
/// </summary>
public static class DuongFunctions {
    [ExcelUDF(
        UnicodeName = "PO.DCA.Duong.Rate",
        Description = "Calculates rate using Duong decline model, {L3/T}. Units of volume {L3} and time {T} must be consistent.")]
    public static double DuongDeclineRate(
        [ExcelUDFParameter(UnicodeName = "q1", Description = "Theoretical rate at t=1, {L3/T}.")] double q1,
        [ExcelUDFParameter(UnicodeName = "Qinf", Description = "Asymptotic late-time rate q_inf, {L3/T}.")] double qInf,
        [ExcelUDFParameter(UnicodeName = "a", Description = "Intercept constant a (dimension varies with m).")] double a,
        [ExcelUDFParameter(UnicodeName = "m", Description = "Slope parameter m, [dimensionless].")] double m,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time) {
        // Named arguments matter here because the constructor order (A, M, Q1, QInf) differs from
        // the spreadsheet order (q1, qInf, a, m). All four are double, so passing them
        // positionally would swap values without a compile error.
        var model = new DuongDecline(A: a, M: m, Q1: q1, QInf: qInf);

        // q1 is anchored at t=1, so time must be in the unit the parameters were fitted in.
        // Fitting in days and evaluating in months moves that anchor.
        return model.Rate(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.Duong.Prod",
        Description = "Calculates cumulative production using Duong decline model, {L3}. Units of volume {L3} and time {T} must be consistent.")]
    public static double DuongDeclineCumulative(
        [ExcelUDFParameter(UnicodeName = "q1", Description = "Theoretical rate at t=1, {L3/T}.")] double q1,
        [ExcelUDFParameter(UnicodeName = "Qinf", Description = "Asymptotic late-time rate q_inf, {L3/T}.")] double qInf,
        [ExcelUDFParameter(UnicodeName = "a", Description = "Intercept constant a (dimension varies with m).")] double a,
        [ExcelUDFParameter(UnicodeName = "m", Description = "Slope parameter m, [dimensionless].")] double m,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time) {
        var model = new DuongDecline(A: a, M: m, Q1: q1, QInf: qInf);

        return model.Cumulative(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.Duong.Time",
        Description = "Time to reach an economic rate limit for Duong decline, {T}. Returns the time when the rate falls to the specified limit.")]
    public static double DuongDeclineTime(
        [ExcelUDFParameter(UnicodeName = "q1", Description = "Theoretical rate at t=1, {L3/T}.")] double q1,
        [ExcelUDFParameter(UnicodeName = "Qinf", Description = "Asymptotic late-time rate q_inf, {L3/T}.")] double qInf,
        [ExcelUDFParameter(UnicodeName = "a", Description = "Intercept constant a (dimension varies with m).")] double a,
        [ExcelUDFParameter(UnicodeName = "m", Description = "Slope parameter m, [dimensionless].")] double m,
        [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate) {
        var model = new DuongDecline(A: a, M: m, Q1: q1, QInf: qInf);

        // qInf is the asymptotic late-time rate, so a Q_econ at or below it may never be reached.
        // The result in that case comes from the model.
        return model.TimeToReachRate(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.Duong.EUR",
        Description = "Estimated Ultimate Recovery (EUR) to an economic rate limit for Duong decline, {L3}.")]
    public static double DuongDeclineEUR(
        [ExcelUDFParameter(UnicodeName = "q1", Description = "Theoretical rate at t=1, {L3/T}.")] double q1,
        [ExcelUDFParameter(UnicodeName = "Qinf", Description = "Asymptotic late-time rate q_inf, {L3/T}.")] double qInf,
        [ExcelUDFParameter(UnicodeName = "a", Description = "Intercept constant a (dimension varies with m).")] double a,
        [ExcelUDFParameter(UnicodeName = "m", Description = "Slope parameter m, [dimensionless].")] double m,
        [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate) {
        var model = new DuongDecline(A: a, M: m, Q1: q1, QInf: qInf);

        // The same unreachable-limit case as PO.DCA.Duong.Time applies here, since the limit is
        // passed through unchanged.
        return model.UltimateByRateLimit(econRate);
    }
	
    [ExcelUDF(
        UnicodeName = "PO.DCA.Duong.Fit",
        Description = "Fit Duong decline to rate-time data and return parameters as a column array (q1, qInf, a, m).")]
    [Memoized]
    public static double[] DuongDeclineFitParameters(
        [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate) {
        var fit = DuongFitter.Fit(time, rate);

        // The order follows the q1, qInf, a, m parameters of the other Duong functions rather than
        // the constructor order, so the column can feed them directly.
        return new double[] { fit.Q1, fit.QInf, fit.A, fit.M };
    }
	
    [ExcelUDF(
        UnicodeName = "PO.DCA.Duong.WFit",
        Description = "Weighted fit of Duong decline to rate-time data and return parameters as a column array (q1, qInf, a, m).")]
    [Memoized]
    public static double[] DuongDeclineWeightedFitParameters(
        [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate,
        [ExcelUDFParameter(UnicodeName = "weights", Description = "Per-sample weights (range or array), same length as inputs.")] double[] weights) {
        // Weights must line up one-to-one with times and rates.
        var fit = DuongFitter.Fit(time, rate, weights);

        return new double[] { fit.Q1, fit.QInf, fit.A, fit.M };
    }
    
    [ExcelUDF(
        UnicodeName = "PO.DCA.Duong.D",
        Description = "Calculates instantaneous decline rate D(t) for Duong model, {1/T}. Computed numerically.")]
    [Memoized]
    public static double DuongDeclineRate_D(
        [ExcelUDFParameter(UnicodeName = "q1", Description = "Theoretical rate at t=1, {L3/T}.")] double q1,
        [ExcelUDFParameter(UnicodeName = "Qinf", Description = "Asymptotic late-time rate q_inf, {L3/T}.")] double qInf,
        [ExcelUDFParameter(UnicodeName = "a", Description = "Intercept constant a (dimension varies with m).")] double a,
        [ExcelUDFParameter(UnicodeName = "m", Description = "Slope parameter m, [dimensionless].")] double m,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time) {
        var model = new DuongDecline(A: a, M: m, Q1: q1, QInf: qInf);

        // The unit of a varies with m, so a and m from one fit must be used together. Pairing a
        // with a different m changes what a means.
        return model.DeclineRate(time);
    }
}
