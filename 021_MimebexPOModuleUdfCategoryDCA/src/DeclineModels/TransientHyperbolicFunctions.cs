/*
 * Publishes the Transient Hyperbolic decline model as worksheet functions. Every scalar function
 * builds a new TransientHyperbolicDecline from Qi, Di, bi, bf and telf, passing 0 for the
 * constructor's last two arguments, and returns one result from it: rate, cumulative, time or
 * recovery to a rate limit, or D(t). The fit functions send the time and rate arrays, with
 * optional weights, to TransientHyperbolicFitter. They return five fitted values in the same order
 * as the scalar functions' first five parameters, so a fit result can drive the other functions
 * directly.
 */
using Mimebex.Engineering.DCA.DeclineModels;
using Mimebex.Engineering.DCA.Fitting.Fitters;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.DCA.DeclineModels
{
    public static class TransientHyperbolicFunctions
    {
        // ------------------------------
        // UDFs — Transient Hyperbolic Model (THM)
        // ------------------------------

        [ExcelUDF(UnicodeName = DcFunctionNames.THMRate, Description = "Calculates production rate using Transient Hyperbolic Model. Units of volume {L3} and time {T} must be consistent.")]
        [Memoized]
        public static double TransientHyperbolicDeclineRate(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
            [ExcelUDFParameter(UnicodeName = "bi", Description = "Initial hyperbolic exponent (typically 2.0 for linear flow).")] double bi,
            [ExcelUDFParameter(UnicodeName = "bf", Description = "Final hyperbolic exponent (boundary-dominated).")] double bf,
            [ExcelUDFParameter(UnicodeName = "telf", Description = "Time to end of linear flow, {T}.")] double telf,
            [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time)
            => new TransientHyperbolicDecline(Qi, Di, bi, bf, telf, 0, 0).Rate(time);

        /// <summary>
        /// Builds the model exactly as the Rate function does, including the two trailing zeros. If
        /// one function changed those values and another did not, rate and cumulative would
        /// describe different curves.
        /// </summary>
        [ExcelUDF(UnicodeName = DcFunctionNames.THMProd, Description = "Calculates cumulative production using Transient Hyperbolic Model. Units of volume {L3} and time {T} must be consistent.")]
        [Memoized]
        public static double TransientHyperbolicDeclineCumulative(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
            [ExcelUDFParameter(UnicodeName = "bi", Description = "Initial hyperbolic exponent (typically 2.0 for linear flow).")] double bi,
            [ExcelUDFParameter(UnicodeName = "bf", Description = "Final hyperbolic exponent (boundary-dominated).")] double bf,
            [ExcelUDFParameter(UnicodeName = "telf", Description = "Time to end of linear flow, {T}.")] double telf,
            [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time)
            => new TransientHyperbolicDecline(Qi, Di, bi, bf, telf, 0, 0).Cumulative(time);

        /// <summary>
        /// econRate takes the place of time as the last argument, and the result is a time in the
        /// units of telf.
        /// </summary>
        [ExcelUDF(UnicodeName = DcFunctionNames.THMTime, Description = "Time to reach an economic rate limit for Transient Hyperbolic Model, {T}.")]
        [Memoized]
        public static double TransientHyperbolicDeclineTime(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
            [ExcelUDFParameter(UnicodeName = "bi", Description = "Initial hyperbolic exponent (typically 2.0 for linear flow).")] double bi,
            [ExcelUDFParameter(UnicodeName = "bf", Description = "Final hyperbolic exponent (boundary-dominated).")] double bf,
            [ExcelUDFParameter(UnicodeName = "telf", Description = "Time to end of linear flow, {T}.")] double telf,
            [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate)
            => new TransientHyperbolicDecline(Qi, Di, bi, bf, telf, 0, 0).TimeToReachRate(econRate);

        /// <summary>
        /// Takes the same inputs as the Time function, but the result is the volume recovered up to
        /// the point where the rate reaches econRate.
        /// </summary>
        [ExcelUDF(UnicodeName = DcFunctionNames.THMEUR, Description = "Estimated Ultimate Recovery (EUR) to an economic rate limit for Transient Hyperbolic Model, {L3}.")]
        [Memoized]
        public static double TransientHyperbolicDeclineEUR(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
            [ExcelUDFParameter(UnicodeName = "bi", Description = "Initial hyperbolic exponent (typically 2.0 for linear flow).")] double bi,
            [ExcelUDFParameter(UnicodeName = "bf", Description = "Final hyperbolic exponent (boundary-dominated).")] double bf,
            [ExcelUDFParameter(UnicodeName = "telf", Description = "Time to end of linear flow, {T}.")] double telf,
            [ExcelUDFParameter(UnicodeName = "Q_econ", Description = "Economic rate limit, {L3/T}.")] double econRate)
            => new TransientHyperbolicDecline(Qi, Di, bi, bf, telf, 0, 0).UltimateByRateLimit(econRate);

        /// <summary>
        /// Returns five parameters, two more than the Stretched Exponential fit, because this model
        /// has separate initial and final exponents and an end-of-linear-flow time.
        /// </summary>
        [ExcelUDF(UnicodeName = DcFunctionNames.THMFit, Description = "Fit Transient Hyperbolic Model to rate-time data and return parameters as a column array (Qi, Di, bi, bf, telf).")]
        [Memoized]
        public static double[] TransientHyperbolicDeclineFitParameters(
            [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
            [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate)
        {
            // Only the five properties read on the next line are taken from the fitter's result.
            // The two constructor arguments that the scalar functions fix at 0 have no slot in
            // this output, so a fit cannot set them.
            var pre = TransientHyperbolicFitter.Fit(time, rate);
            // The order Qi, Di, Bi, Bf, Telf lines up with the scalar parameters Qi, Di, bi, bf,
            // telf. For a fit spilled into A1:A5, PO.DCA.THM.Rate takes A1 to A5 as its first five
            // arguments and a time as the sixth.
            return [pre.Qi, pre.Di, pre.Bi, pre.Bf, pre.Telf];
        }

        [ExcelUDF(UnicodeName = DcFunctionNames.THMWFit, Description = "Weighted fit of Transient Hyperbolic Model to rate-time data and return parameters as a column array (Qi, Di, bi, bf, telf).")]
        [Memoized]
        public static double[] TransientHyperbolicDeclineWeightedFitParameters(
            [ExcelUDFParameter(UnicodeName = "times", Description = "Time samples (range or array).")] double[] time,
            [ExcelUDFParameter(UnicodeName = "rates", Description = "Observed rates (range or array).")] double[] rate,
            [ExcelUDFParameter(UnicodeName = "weights", Description = "Per-sample weights (range or array), same length as inputs.")] double[]? weights)
        {
            // weights may be null and is passed through unchanged; how a missing or shorter
            // weights array is handled is left to the fitter.
            var pre = TransientHyperbolicFitter.Fit(time, rate, weights);
            // Keeps the unweighted fit's order, so either fit can feed the same downstream
            // formulas.
            return [pre.Qi, pre.Di, pre.Bi, pre.Bf, pre.Telf];
        }

        /// <summary>
        /// Uses the same construction as the Rate function, trailing zeros included, so that D(t)
        /// belongs to the same curve the Rate function evaluates.
        /// </summary>
        [ExcelUDF(UnicodeName = DcFunctionNames.THMD, Description = "Calculates instantaneous decline rate D(t) for Transient Hyperbolic Model, {1/T}. Computed analytically.")]
        [Memoized]
        public static double TransientHyperbolicDeclineRate_D(
            [ExcelUDFParameter(UnicodeName = "Qi", Description = "Initial rate, {L3/T}.")] double Qi,
            [ExcelUDFParameter(UnicodeName = "Di", Description = "Initial nominal decline rate, {1/T}.")] double Di,
            [ExcelUDFParameter(UnicodeName = "bi", Description = "Initial hyperbolic exponent (typically 2.0 for linear flow).")] double bi,
            [ExcelUDFParameter(UnicodeName = "bf", Description = "Final hyperbolic exponent (boundary-dominated).")] double bf,
            [ExcelUDFParameter(UnicodeName = "telf", Description = "Time to end of linear flow, {T}.")] double telf,
            [ExcelUDFParameter(UnicodeName = "time", Description = "Time, {T}.")] double time)
            => new TransientHyperbolicDecline(Qi, Di, bi, bf, telf, 0, 0).DeclineRate(time);
    }
}
