using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.DCA.DeclineModels;
public static class ModifiedHyperbolicFunctions
{
    #region Analytic Functions

    [ExcelUDF(
        UnicodeName = "PO.DCA.ModHyp.Rate",
        Description = "Calculates rate using modified hyperbolic production decline curve. Units of volume {L3} and time {T} must be consistent.")]
    public static double ModifiedHyperbolicDeclineRate(
        [ExcelUDFParameter(
            UnicodeName = "Qi",
            Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(
            UnicodeName = "Di",
            Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(
            UnicodeName = "Dlim",
            Description = "Decline rate limit when switch to exponential decline occurs (Dlim <= Di), {1/T}.")] double Dlim,
        [ExcelUDFParameter(
            UnicodeName = "b",
            Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Time, {T}.")] double time)
    {
        ModifiedHyperbolicDecline decline = new(Qi, Di, Dlim, b);
        return decline.Rate(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.ModHyp.Prod",
        Description = "Calculates cumulative production using modified hyperbolic production decline curve. Units of volume {L3} and time {T} must be consistent.")]
    public static double ModifiedHyperbolicDeclineCumulative(
        [ExcelUDFParameter(
            UnicodeName = "Qi",
            Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(
            UnicodeName = "Di",
            Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(
            UnicodeName = "Dlim",
            Description = "Decline rate limit when switch to exponential decline occurs (Dlim <= Di), {1/T}.")] double Dlim,
        [ExcelUDFParameter(
            UnicodeName = "b",
            Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Time, {T}.")] double time)
    {
        ModifiedHyperbolicDecline decline = new(Qi, Di, Dlim, b);
        return decline.Cumulative(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.ModHyp.Time",
        Description = "Time to reach an economic rate limit for modified hyperbolic decline, {T}. Returns the time when the production rate falls to the specified economic limit.")]
    public static double ModifiedHyperbolicDeclineTime(
        [ExcelUDFParameter(
            UnicodeName = "Qi",
            Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(
            UnicodeName = "Di",
            Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(
            UnicodeName = "Dlim",
            Description = "Decline rate limit when switch to exponential decline occurs (Dlim <= Di), {1/T}.")] double Dlim,
        [ExcelUDFParameter(
            UnicodeName = "b",
            Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(
            UnicodeName = "Q_econ",
            Description = "Economic rate limit, {L3/T}.")] double econRate)
    {
        ModifiedHyperbolicDecline decline = new(Qi, Di, Dlim, b);
        return decline.TimeToReachRate(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.ModHyp.EUR",
        Description = "Estimated Ultimate Recovery (EUR) to an economic rate limit for modified hyperbolic decline, {L3}. Returns cumulative production up to the time the rate reaches the economic limit.")]
    public static double ModifiedHyperbolicDeclineEUR(
        [ExcelUDFParameter(
            UnicodeName = "Qi",
            Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(
            UnicodeName = "Di",
            Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(
            UnicodeName = "Dlim",
            Description = "Decline rate limit when switch to exponential decline occurs (Dlim <= Di), {1/T}.")] double Dlim,
        [ExcelUDFParameter(
            UnicodeName = "b",
            Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(
            UnicodeName = "Q_econ",
            Description = "Economic rate limit, {L3/T}.")] double econRate)
    {
        ModifiedHyperbolicDecline decline = new(Qi, Di, Dlim, b);
        return decline.UltimateByRateLimit(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.ModHyp.Fit",
        Description = "Fit Modified Hyperbolic decline to rate-time data and return parameters as a column array (Qi, Di, Dlim, b).")]
    [Memoized]
    public static double[] ModifiedHyperbolicDeclineFitParameters(
        [ExcelUDFParameter(
            UnicodeName = "times",
            Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(
            UnicodeName = "rates",
            Description = "Observed rates (range or array).")] double[] rate)
    {
        var model = ModifiedHyperbolicFitter.Fit(time, rate);
        return [model.Qi, model.Di, model.Dlim, model.B];
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.ModHyp.WFit",
        Description = "Weighted fit of Modified Hyperbolic decline to rate-time data and return parameters as a column array (Qi, Di, Dlim, b).")]
    [Memoized]
    public static double[] ModifiedHyperbolicDeclineWeightedFitParameters(
        [ExcelUDFParameter(
            UnicodeName = "times",
            Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(
            UnicodeName = "rates",
            Description = "Observed rates (range or array).")] double[] rate,
        [ExcelUDFParameter(
            UnicodeName = "weights",
            Description = "Per-sample weights (range or array), same length as inputs.")] double[] weights)
    {
        var model = ModifiedHyperbolicFitter.Fit(time, rate, weights);
        return [model.Qi, model.Di, model.Dlim, model.B];
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.ModHyp.D",
        Description = "Calculates instantaneous decline rate D(t) for Modified Hyperbolic decline, {1/T}. Computed numerically.")]
    [Memoized]
    public static double ModifiedHyperbolicDeclineRate_D(
        [ExcelUDFParameter(
            UnicodeName = "Qi",
            Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(
            UnicodeName = "Di",
            Description = "Initial nominal decline rate, {1/T}.")] double Di,
        [ExcelUDFParameter(
            UnicodeName = "Dlim",
            Description = "Decline rate limit when switch to exponential decline occurs (Dlim <= Di), {1/T}.")] double Dlim,
        [ExcelUDFParameter(
            UnicodeName = "b",
            Description = "Hyperbolic exponent, [dimensionless].")] double b,
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Time, {T}.")] double time)
    {
        ModifiedHyperbolicDecline decline = new(Qi, Di, Dlim, b);
        return decline.DeclineRate(time);
    }

    #endregion
}
