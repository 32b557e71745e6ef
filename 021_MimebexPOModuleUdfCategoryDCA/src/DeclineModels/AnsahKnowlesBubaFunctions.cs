using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.DCA;
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;

namespace Mimebex.PO.Module.Udf.Category.DCA.DeclineModels;

/// <summary>
/// Excel UDFs for the Ansah-Knowles-Buba (AKB) bounded-reservoir decline
/// model: rate, cumulative, time-to-limit, EUR, fitting, and instantaneous
/// decline rate. Exposed as PO.DCA.AKB.* functions.
/// </summary>
public static class AnsahKnowlesBubaFunctions
{
    [ExcelUDF(
    UnicodeName = "PO.DCA.AKB.Rate",
    Description = "Calculates production rate using Ansah-Knowles-Buba (2000) semi-analytical decline model for bounded reservoirs. Units of volume {L3} and time {T} must be consistent.")]
    [Memoized]
    public static double AnsahKnowlesBubaDeclineRate(
    [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
    [ExcelUDFParameter(UnicodeName = "alpha", Description = "Decline shape parameter related to reservoir characteristics, [dimensionless].")] double alpha,
    [ExcelUDFParameter(UnicodeName = "beta", Description = "Decline rate parameter controlling speed of decline, {1/T}.")] double beta,
    [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time)
    {
        DeclineModelBase model = new AnsahKnowlesBubaDecline(Qi, alpha, beta);
        return model.Rate(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.AKB.Prod",
        Description = "Calculates cumulative production using Ansah-Knowles-Buba (2000) semi-analytical decline model for bounded reservoirs. Units of volume {L3} and time {T} must be consistent.")]
    [Memoized]
    public static double AnsahKnowlesBubaDeclineCumulative(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(UnicodeName = "alpha", Description = "Decline shape parameter related to reservoir characteristics, [dimensionless].")] double alpha,
        [ExcelUDFParameter(UnicodeName = "beta", Description = "Decline rate parameter controlling speed of decline, {1/T}.")] double beta,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time)
    {
        DeclineModelBase model = new AnsahKnowlesBubaDecline(Qi, alpha, beta);
        return model.Cumulative(time);
    }

    [ExcelUDF(UnicodeName = "PO.DCA.AKB.Time",
        Description = "Time to reach an economic rate limit for Ansah-Knowles-Buba (2000) decline, {T}. Returns the time when the production rate falls to the specified economic limit.")]
    [Memoized]
    public static double AnsahKnowlesBubaDeclineTime(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(UnicodeName = "alpha", Description = "Decline shape parameter related to reservoir characteristics, [dimensionless].")] double alpha,
        [ExcelUDFParameter(UnicodeName = "beta", Description = "Decline rate parameter controlling speed of decline, {1/T}.")] double beta,
        [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate)
    {
        DeclineModelBase model = new AnsahKnowlesBubaDecline(Qi, alpha, beta);
        double econTime = model.TimeToReachRate(
            econRate,
            tolerance: 1e-9,
            maxIterations: 100);
        return econTime;
    }

    [ExcelUDF(UnicodeName = "PO.DCA.AKB.EUR",
        Description = "Estimated Ultimate Recovery (EUR) to an economic rate limit for Ansah-Knowles-Buba (2000) decline, {L3}. Returns cumulative production up to the time the rate reaches the economic limit.")]
    [Memoized]
    public static double AnsahKnowlesBubaDeclineEUR(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(UnicodeName = "alpha", Description = "Decline shape parameter related to reservoir characteristics, [dimensionless].")] double alpha,
        [ExcelUDFParameter(UnicodeName = "beta", Description = "Decline rate parameter controlling speed of decline, {1/T}.")] double beta,
        [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate)
    {
        DeclineModelBase model = new AnsahKnowlesBubaDecline(Qi, alpha, beta);
        return model.UltimateByRateLimit(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.AKB.Fit",
        Description = "Fit Ansah-Knowles-Buba (2000) decline to rate-time data and return parameters as a column array (Qi, Alpha, Beta).")]
    [Memoized]
    public static double[] AnsahKnowlesBubaDeclineFitParameters(
        [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate)
    {
        var model = AnsahKnowlesBubaFitter.Fit(time, rate);
        return [model.Qi, model.Alpha, model.Beta];
    }

    [ExcelUDF(
    UnicodeName = "PO.DCA.AKB.WFit",
    Description = "Weighted fit of Ansah-Knowles-Buba (2000) decline to rate-time data and return parameters as a column array (Qi, Alpha, Beta).")]
    [Memoized]
    public static double[] AnsahKnowlesBubaDeclineWeightedFitParameters(
    [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
    [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate,
    [ExcelUDFParameter(UnicodeName = "weights", Description = "Per-sample weights (range or array), same length as inputs.")] double[] weights)
    {
        var model = AnsahKnowlesBubaFitter.Fit(time, rate, weights);
        return [model.Qi, model.Alpha, model.Beta];
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.AKB.D",
        Description = "Calculates instantaneous decline rate D(t) for Ansah-Knowles-Buba (2000) decline, {1/T}. Computed numerically.")]
    [Memoized]
    public static double AnsahKnowlesBubaDeclineRate_D(
        [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
        [ExcelUDFParameter(UnicodeName = "alpha", Description = "Decline shape parameter related to reservoir characteristics, [dimensionless].")] double alpha,
        [ExcelUDFParameter(UnicodeName = "beta", Description = "Decline rate parameter controlling speed of decline, {1/T}.")] double beta,
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time)
    {
        DeclineModelBase model = new AnsahKnowlesBubaDecline(Qi, alpha, beta);
        return model.DeclineRate(time);
    }
}
