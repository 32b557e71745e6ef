using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;

namespace Mimebex.PO.Module.Udf.Category.DCA.DeclineModels;

/// <summary>
/// Thin spreadsheet wrappers over ArpsHyperbolicDecline. Every call builds its own model from the
/// arguments, so no model instance is shared between calls.
/// </summary>
public static class ArpsFunctions {
    [ExcelUDF(
        UnicodeName = "PO.DCA.Arps.Rate",
        Description = "Calculates rate using Arps (1945) decline curve, {L3/T}. Units of volume {L3} and time {T} must be consistent. Use b=0 for exponential, 0<b<1 for hyperbolic, b=1 for harmonic.")]
    [Memoized]
    public static double HyperbolicDeclineRate(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(UnicodeName = "b", Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time) {
        // Di is a nominal rate and must use the same time unit as time. A decline of 0.6 per year
        // is 0.05 per month, so mixing units skews every result.
        var model = new ArpsHyperbolicDecline(Qi, Di, b);

        // Under the Arps hyperbolic form, Qi=1000, Di=0.5, b=0.5 and time=4 give
        // 1000/(1+0.5×0.5×4)^(1/0.5) = 1000/4 = 250.
        return model.Rate(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.Arps.Prod",
        Description = "Calculates cumulative production using Arps (1945) decline curve, {L3}. Units of volume {L3} and time {T} must be consistent. Use b=0 for exponential, 0<b<1 for hyperbolic, b=1 for harmonic.")]
    [Memoized]
    public static double HyperbolicDeclineCumulative(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(UnicodeName = "b", Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time) {
        var model = new ArpsHyperbolicDecline(Qi, Di, b);

        return model.Cumulative(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.Arps.Time",
        Description = "Time to reach an economic rate limit for Arps decline, {T}. Returns the time when the production rate falls to the specified economic limit.")]
    [Memoized]
    public static double HyperbolicDeclineTime(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(UnicodeName = "b", Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate) {
        var model = new ArpsHyperbolicDecline(Qi, Di, b);

        // The economic limit is in the same rate units as Qi. It is passed through unchanged, so a
        // limit at or above Qi is handled by the model.
        return model.TimeToReachRate(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.Arps.EUR",
        Description = "Estimated Ultimate Recovery (EUR) to an economic rate limit for Arps decline, {L3}. Returns cumulative production up to the time the rate reaches the economic limit.")]
    [Memoized]
    public static double HyperbolicDeclineEUR(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(UnicodeName = "b", Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate) {
        var model = new ArpsHyperbolicDecline(Qi, Di, b);

        // This EUR is the cumulative production up to the time PO.DCA.Arps.Time returns for the
        // same arguments.
        return model.UltimateByRateLimit(econRate);
    }
	
    [ExcelUDF(
        UnicodeName = "PO.DCA.Arps.Fit",
        Description = "Fit Arps decline to rate-time data and return parameters as a column array (Qi, Di, b).")]
    [Memoized]
    public static double[] HyperbolicDeclineFitParameters(
        [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate) {
        var fit = ArpsHyperbolicFitter.Fit(time, rate);

        // The order matches the Qi, Di, b parameters of the other Arps functions, so the returned
        // column can feed them directly.
        return new double[] { fit.Qi, fit.Di, fit.B };
    }
	
    [ExcelUDF(
        UnicodeName = "PO.DCA.Arps.WFit",
        Description = "Fit Arps decline to rate-time data with weights and return parameters as a column array (Qi, Di, b).")]
    [Memoized]
    public static double[] HyperbolicDeclineWeightedFitParameters(
        [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate,
        [ExcelUDFParameter(UnicodeName = "weights", Description = "Per-sample weights (range or array), same length as inputs.")] double[] weights) {
        // Weights must line up one-to-one with times and rates.
        var fit = ArpsHyperbolicFitter.Fit(time, rate, weights);

        return new double[] { fit.Qi, fit.Di, fit.B };
    }
    
    [ExcelUDF(
        UnicodeName = "PO.DCA.Arps.D",
        Description = "Calculates instantaneous decline rate D(t) for Arps decline, {1/T}. D(t) = Di/(1+b×Di×t). Computed numerically.")]
    [Memoized]
    public static double HyperbolicDeclineRate_D(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(UnicodeName = "b", Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time) {
        var model = new ArpsHyperbolicDecline(Qi, Di, b);

        // With the formula in the description, Di=0.5, b=0.5 and time=4 give 0.5/(1+0.5×0.5×4) =
        // 0.25. With b=0, D stays equal to Di at every time.
        return model.DeclineRate(time);
    }
}
