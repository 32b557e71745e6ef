/*
 * Publishes the Stretched Exponential decline model as worksheet functions. Each scalar function
 * builds a new StretchedExponentialDecline from Qi, tau and n on every call and returns one result
 * from it: rate, cumulative, time or recovery to a rate limit, or D(t). The two fit functions hand
 * the time and rate arrays, plus optional weights, to StretchedExponentialFitter and return the
 * fitted parameters as a three-element array.
 */
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.DCA.DeclineModels
{
    public static class StretchedExponentialFunctions
    {
        // ------------------------------
        // UDFs — Stretched Exponential (SEDM)
        // ------------------------------

        [ExcelUDF(UnicodeName = DcFunctionNames.SEDMRate, Description = "Calculates production rate using Stretched Exponential decline model. Units of volume {L3} and time {T} must be consistent.")]
        [Memoized]
        public static double StretchedExponentialDeclineRate(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "tau", Description = "Characteristic time parameter, {T}.")] double tau,
            [ExcelUDFParameter(UnicodeName = "n", Description = "Exponent parameter, [dimensionless].")] double n,
            [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time)
            => new StretchedExponentialDecline(Qi, tau, n).Rate(time);

        /// <summary>
        /// Takes the same parameters in the same order as the Rate function, so both can point at
        /// one set of parameter cells and differ only in the model method called.
        /// </summary>
        [ExcelUDF(UnicodeName = DcFunctionNames.SEDMProd, Description = "Calculates cumulative production using Stretched Exponential decline model. Units of volume {L3} and time {T} must be consistent.")]
        [Memoized]
        public static double StretchedExponentialDeclineCumulative(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "tau", Description = "Characteristic time parameter, {T}.")] double tau,
            [ExcelUDFParameter(UnicodeName = "n", Description = "Exponent parameter, [dimensionless].")] double n,
            [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time)
            => new StretchedExponentialDecline(Qi, tau, n).Cumulative(time);

        /// <summary>
        /// The last argument is a rate, not a time. The result is the time at which the model's
        /// rate falls to econRate, in the same time unit as tau.
        /// </summary>
        [ExcelUDF(UnicodeName = DcFunctionNames.SEDMTime, Description = "Time to reach an economic rate limit for Stretched Exponential decline, {T}.")]
        [Memoized]
        public static double StretchedExponentialDeclineTime(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "tau", Description = "Characteristic time parameter, {T}.")] double tau,
            [ExcelUDFParameter(UnicodeName = "n", Description = "Exponent parameter, [dimensionless].")] double n,
            [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate)
            => new StretchedExponentialDecline(Qi, tau, n).TimeToReachRate(econRate);

        /// <summary>
        /// Uses the same inputs as the Time function but returns a volume: the recovery the model
        /// gives up to the economic rate limit, rather than up to a chosen time.
        /// </summary>
        [ExcelUDF(UnicodeName = DcFunctionNames.SEDMEUR, Description = "Estimated Ultimate Recovery (EUR) to an economic rate limit for Stretched Exponential decline, {L3}.")]
        [Memoized]
        public static double StretchedExponentialDeclineEUR(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "tau", Description = "Characteristic time parameter, {T}.")] double tau,
            [ExcelUDFParameter(UnicodeName = "n", Description = "Exponent parameter, [dimensionless].")] double n,
            [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate)
            => new StretchedExponentialDecline(Qi, tau, n).UltimateByRateLimit(econRate);

        [ExcelUDF(UnicodeName = DcFunctionNames.SEDMFit, Description = "Fit Stretched Exponential decline to rate-time data and return parameters as a column array (Qi, Tau, N).")]
        [Memoized]
        public static double[] StretchedExponentialDeclineFitParameters(
            [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
            [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate)
        {
            // No length or content checks happen here; the arrays go to the fitter exactly as
            // Excel supplied them.
            var fitted = StretchedExponentialFitter.Fit(time, rate);
            // The order Qi, Tau, N matches the scalar functions' Qi, tau, n parameters. A result
            // spilled into, say, A1:A3 can therefore be passed as the first three arguments of
            // PO.DCA.SEDM.Rate, with a time as the fourth.
            return [fitted.Qi, fitted.Tau, fitted.N];
        }

        [ExcelUDF(UnicodeName = DcFunctionNames.SEDMWFit, Description = "Weighted fit of Stretched Exponential decline to rate-time data and return parameters as a column array (Qi, Tau, N).")]
        [Memoized]
        public static double[] StretchedExponentialDeclineWeightedFitParameters(
            [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
            [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate,
            [ExcelUDFParameter(UnicodeName = "weights", Description = "Per-sample weights (range or array), same length as inputs.")] double[]? weights)
        {
            // weights is nullable and is forwarded unchanged, so the fitter alone decides how a
            // missing weights array is treated.
            var fitted = StretchedExponentialFitter.Fit(time, rate, weights);
            // Returns the same order as the unweighted fit, so a sheet can switch between the two
            // without moving downstream references.
            return [fitted.Qi, fitted.Tau, fitted.N];
        }

        /// <summary>
        /// Qi is passed only to build the model; the formula in the description does not contain
        /// it. By that formula the power term is 1 when time equals tau, so D equals n/tau; for
        /// example, n = 0.5 and tau = 10 give 0.05 per unit of T.
        /// </summary>
        [ExcelUDF(UnicodeName = DcFunctionNames.SEDMD, Description = "Calculates instantaneous decline rate D(t) for Stretched Exponential model, {1/T}. D(t) = (n/τ)×(t/τ)^(n-1). Computed numerically.")]
        [Memoized]
        public static double StretchedExponentialDeclineRate_D(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "tau", Description = "Characteristic time parameter, {T}.")] double tau,
            [ExcelUDFParameter(UnicodeName = "n", Description = "Exponent parameter, [dimensionless].")] double n,
            [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time)
            => new StretchedExponentialDecline(Qi, tau, n).DeclineRate(time);
    }
}
