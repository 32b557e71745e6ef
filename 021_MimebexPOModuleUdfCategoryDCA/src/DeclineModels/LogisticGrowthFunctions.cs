using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.DCA.DeclineModels;
public static class LogisticGrowthFunctions
{
    #region Analytic Functions

    [ExcelUDF(
        UnicodeName = "PO.DCA.LGM.Rate",
        Description = "Calculates production rate using Logistic Growth Model (LGM). Units of volume {L3} and time {T} must be consistent.")]
    [Memoized]
    public static double LogisticGrowthDeclineRate(
        [ExcelUDFParameter(
            UnicodeName = "K",
            Description = "Carrying capacity (maximum EUR), {L3}.")] double K,
        [ExcelUDFParameter(
            UnicodeName = "a",
            Description = "Time constant (t^n at which Np = K/2), {T^n}.")] double a,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Hyperbolic exponent (typically 0 < n < 1).")] double n,
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Time, {T}.")] double time)
    {
        var decline = new LogisticGrowthDecline(K, a, n);
        return decline.Rate(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.LGM.Prod",
        Description = "Calculates cumulative production using Logistic Growth Model (LGM). Units of volume {L3} and time {T} must be consistent.")]
    [Memoized]
    public static double LogisticGrowthDeclineCumulative(
        [ExcelUDFParameter(
            UnicodeName = "K",
            Description = "Carrying capacity (maximum EUR), {L3}.")] double K,
        [ExcelUDFParameter(
            UnicodeName = "a",
            Description = "Time constant (t^n at which Np = K/2), {T^n}.")] double a,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Hyperbolic exponent (typically 0 < n < 1).")] double n,
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Time, {T}.")] double time)
    {
        var decline = new LogisticGrowthDecline(K, a, n);
        return decline.Cumulative(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.LGM.Time",
        Description = "Time to reach an economic rate limit for Logistic Growth Model (LGM), {T}.")]
    [Memoized]
    public static double LogisticGrowthDeclineTime(
        [ExcelUDFParameter(
            UnicodeName = "K",
            Description = "Carrying capacity (maximum EUR), {L3}.")] double K,
        [ExcelUDFParameter(
            UnicodeName = "a",
            Description = "Time constant (t^n at which Np = K/2), {T^n}.")] double a,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Hyperbolic exponent (typically 0 < n < 1).")] double n,
        [ExcelUDFParameter(
            UnicodeName = "Q_econ",
            Description = "Economic rate limit, {L3/T}.")] double econRate)
    {
        var decline = new LogisticGrowthDecline(K, a, n);
        return decline.TimeToReachRate(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.LGM.EUR",
        Description = "Estimated Ultimate Recovery (EUR) to an economic rate limit for Logistic Growth Model (LGM), {L3}. Returns cumulative production up to the time the rate reaches the economic limit; with Q_econ 0 or less, the carrying capacity K.")]
    [Memoized]
    public static double LogisticGrowthDeclineEUR(
        [ExcelUDFParameter(
            UnicodeName = "K",
            Description = "Carrying capacity (maximum EUR), {L3}.")] double K,
        [ExcelUDFParameter(
            UnicodeName = "a",
            Description = "Time constant (t^n at which Np = K/2), {T^n}.")] double a,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Hyperbolic exponent (typically 0 < n < 1).")] double n,
        [ExcelUDFParameter(
            UnicodeName = "Q_econ",
            Description = "Economic rate limit; 0 or less gives the carrying capacity K, {L3/T}.")] double econRate)
    {
        var decline = new LogisticGrowthDecline(K, a, n);
        return econRate > 0 ? decline.UltimateByRateLimit(econRate) : decline.EUR();
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.LGM.Fit",
        Description = "Fit Logistic Growth Model (LGM) to rate-time data and return parameters as a column array (K, a, n).")]
    [Memoized]
    public static double[] LogisticGrowthDeclineFitParameters(
        [ExcelUDFParameter(
            UnicodeName = "times",
            Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(
            UnicodeName = "rates",
            Description = "Observed rates (range or array).")] double[] rate)
    {
        var model = LogisticGrowthFitter.Fit(time, rate);
        return [model.K, model.A, model.N];
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.LGM.WFit",
        Description = "Weighted fit of Logistic Growth Model (LGM) to rate-time data and return parameters as a column array (K, a, n).")]
    [Memoized]
    public static double[] LogisticGrowthDeclineWeightedFitParameters(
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
        var model = LogisticGrowthFitter.Fit(time, rate, weights);
        return [model.K, model.A, model.N];
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.LGM.D",
        Description = "Calculates instantaneous decline rate D(t) for Logistic Growth Model (LGM), {1/T}. Computed analytically.")]
    [Memoized]
    public static double LogisticGrowthDeclineRate_D(
        [ExcelUDFParameter(
            UnicodeName = "K",
            Description = "Carrying capacity (maximum EUR), {L3}.")] double K,
        [ExcelUDFParameter(
            UnicodeName = "a",
            Description = "Time constant (t^n at which Np = K/2), {T^n}.")] double a,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Hyperbolic exponent (typically 0 < n < 1).")] double n,
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Time, {T}.")] double time)
    {
        var decline = new LogisticGrowthDecline(K, a, n);
        return decline.DeclineRate(time);
    }

    #endregion
}
