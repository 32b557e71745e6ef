using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.DCA.DeclineModels;
public static class PowerLawFunctions
{
    #region Analytic Functions

    [ExcelUDF(
        UnicodeName = "PO.DCA.PLE.Rate",
        Description = "Calculates production rate using Power Law Exponential (PLE) rate decline model. Units of volume {L3} and time {T} must be consistent.")]
    public static double PowerLawExponentialDeclineRate(
        [ExcelUDFParameter(
            UnicodeName = "Qi0",
            Description = "Rate \"intercept\", {L3/T}.")] double Qi_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Di0",
            Description = "Power-law decline coefficient, {1/T^n}.")] double Di_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Dinf",
            Description = "Decline constant at \"infinite time\" (D_inf <= Di_intercept), {1/T}.")] double D_inf,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Time \"exponent\", [dimensionless].")] double n,
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Time, {T}.")] double time)
    {
        PowerLawExponentialDecline decline = new(Qi_intercept, Di_intercept, D_inf, n);
        return decline.Rate(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.PLE.Prod",
        Description = "Calculates cumulative production using Power Law Exponential (PLE) rate decline model. Units of volume {L3} and time {T} must be consistent.")]
    public static double PowerLawExponentialDeclineCumulative(
        [ExcelUDFParameter(
            UnicodeName = "Qi0",
            Description = "Rate \"intercept\", {L3/T}.")] double Qi_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Di0",
            Description = "Power-law decline coefficient, {1/T^n}.")] double Di_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Dinf",
            Description = "Decline constant at \"infinite time\" (D_inf <= Di_intercept), {1/T}.")] double D_inf,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Time \"exponent\", [dimensionless].")] double n,
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Time, {T}.")] double time)
    {
        PowerLawExponentialDecline decline = new(Qi_intercept, Di_intercept, D_inf, n);
        return decline.Cumulative(time);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.PLE.Time",
        Description = "Time to reach an economic rate limit for Power Law Exponential (PLE) decline, {T}. Returns the time when the production rate falls to the specified economic limit.")]
    public static double PowerLawExponentialDeclineTime(
        [ExcelUDFParameter(
            UnicodeName = "Qi0",
            Description = "Rate \"intercept\", {L3/T}.")] double Qi_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Di0",
            Description = "Power-law decline coefficient, {1/T^n}.")] double Di_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Dinf",
            Description = "Decline constant at \"infinite time\" (D_inf <= Di_intercept), {1/T}.")] double D_inf,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Time \"exponent\", [dimensionless].")] double n,
        [ExcelUDFParameter(
            UnicodeName = "Q_econ",
            Description = "Economic rate limit, {L3/T}.")] double econRate)
    {
        PowerLawExponentialDecline decline = new(Qi_intercept, Di_intercept, D_inf, n);
        return decline.TimeToReachRate(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.PLE.EUR",
        Description = "Estimated Ultimate Recovery (EUR) to an economic rate limit for Power Law Exponential (PLE) decline, {L3}. Returns cumulative production up to the time the rate reaches the economic limit.")]
    public static double PowerLawExponentialDeclineEUR(
        [ExcelUDFParameter(
            UnicodeName = "Qi0",
            Description = "Rate \"intercept\", {L3/T}.")] double Qi_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Di0",
            Description = "Power-law decline coefficient, {1/T^n}.")] double Di_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Dinf",
            Description = "Decline constant at \"infinite time\" (D_inf <= Di_intercept), {1/T}.")] double D_inf,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Time \"exponent\", [dimensionless].")] double n,
        [ExcelUDFParameter(
            UnicodeName = "Q_econ",
            Description = "Economic rate limit, {L3/T}.")] double econRate)
    {
        PowerLawExponentialDecline decline = new(Qi_intercept, Di_intercept, D_inf, n);
        return decline.UltimateByRateLimit(econRate);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.PLE.Fit",
        Description = "Fit Power Law Exponential (PLE) decline to rate-time data and return parameters as a column array (Qi_intercept, Di_intercept, D_inf, n).")]
    [Memoized]
    public static double[] PowerLawExponentialDeclineFitParameters(
        [ExcelUDFParameter(
            UnicodeName = "times",
            Description = "Time samples (range or array).")] double[] time,
        [ExcelUDFParameter(
            UnicodeName = "rates",
            Description = "Observed rates (range or array).")] double[] rate)
    {
        var model = PowerLawExponentialFitter.Fit(time, rate);
        return [model.Qi_intercept, model.Di_intercept, model.D_inf, model.N];
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.PLE.WFit",
        Description = "Weighted fit of Power Law Exponential (PLE) decline to rate-time data and return parameters as a column array (Qi_intercept, Di_intercept, D_inf, n).")]
    [Memoized]
    public static double[] PowerLawExponentialDeclineWeightedFitParameters(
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
        var model = PowerLawExponentialFitter.Fit(time, rate, weights);
        return [model.Qi_intercept, model.Di_intercept, model.D_inf, model.N];
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.PLE.D",
        Description = "Calculates instantaneous decline rate D(t) for Power Law Exponential (PLE) model, {1/T}. D(t) = D∞ + n×Di0×t^(n-1). Computed numerically.")]
    [Memoized]
    public static double PowerLawExponentialDeclineRate_D(
        [ExcelUDFParameter(
            UnicodeName = "Qi0",
            Description = "Rate \"intercept\", {L3/T}.")] double Qi_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Di0",
            Description = "Power-law decline coefficient, {1/T^n}.")] double Di_intercept,
        [ExcelUDFParameter(
            UnicodeName = "Dinf",
            Description = "Decline constant at \"infinite time\" (D_inf <= Di_intercept), {1/T}.")] double D_inf,
        [ExcelUDFParameter(
            UnicodeName = "n",
            Description = "Time \"exponent\", [dimensionless].")] double n,
        [ExcelUDFParameter(
            UnicodeName = "time",
            Description = "Time, {T}.")] double time)
    {
        PowerLawExponentialDecline decline = new(Qi_intercept, Di_intercept, D_inf, n);
        return decline.DeclineRate(time);
    }

    #endregion
}
