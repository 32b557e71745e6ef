using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.DCA.Diagnostics;
using Mimebex.XllExpress.Aspects;
using BourdetDerivativeCalculator = Mimebex.Engineering.DCA.Diagnostics.BourdetDerivative;

namespace Mimebex.PO.Module.Udf.Category.DCA.Diagnostics;

/// <summary>
/// Excel UDFs for production diagnostics: derivatives and flow-regime
/// indicators. Exposed as PO.DCA.* functions.
/// </summary>
public static class DiagnosticFunctions
{
    /// <summary>
    /// Calculates the Bourdet (smoothed) derivative at a specified time point.
    /// Used for flow regime identification and production diagnostics.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.DCA.Diag.Bourdet",
        Description = "Calculates the Bourdet (smoothed) derivative at point t. Used for flow regime identification and production diagnostics.")]
    public static double BourdetDerivative(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "Sample points, strictly increasing. The result is dy/dx on the abscissa you pass. For the semilog derivative well-test analysis wants, use PO.DCA.Diag.Bourdet.SemiLog instead.")] double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "Sample values (rate, pressure, or cumulative production).")] double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "One of x_values: the sample point at which to calculate the derivative.")] double t,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Smoothing window in natural-log cycles of x: the least separation in ln(x) a neighbour must have from t to be used. L=0 uses adjacent points. Typical: 0.1-0.5. It only engages where the data is sampled finer than L. Requires x>0.")] double smoothing)
    {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        if (xValues.Length < 2) throw new ArgumentOutOfRangeException(nameof(xValues), xValues.Length, "At least 2 data points are required.");
        ValidationHelper.ValidateStrictlyIncreasing(xValues, "x_values");
        if (!(smoothing >= 0)) throw new ArgumentOutOfRangeException(nameof(smoothing), smoothing, "Smoothing must be non-negative.");

        int closestIndex = ValidationHelper.IndexOfSamplePoint(xValues, t, "x_values");
        double closestX = xValues[closestIndex];

        return BourdetDerivativeCalculator.Calculate(xValues, yValues, closestX, smoothing);
    }

    /// <summary>
    /// Calculates the classical Bourdet derivative dy/d(ln x), the log-domain estimator
    /// used for semilog and log-log well-test analysis. Multiply by LN(10) for a slope
    /// per log cycle.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.DCA.Diag.Bourdet.SemiLog",
        Description = "Calculates the classical Bourdet derivative dy/d(ln x) at point t, the log-domain estimator used for semilog and log-log well-test analysis. Multiply by LN(10) for a slope per log cycle.")]
    public static double BourdetSemiLogDerivative(
        [ExcelUDFParameter(UnicodeName = "x_values", Description = "Sample points, strictly increasing. Pass the raw abscissa - time, or Horner time sorted ascending (it runs backwards in time order) - never its logarithm; the log is taken internally.")] double[] xValues,
        [ExcelUDFParameter(UnicodeName = "y_values", Description = "Sample values (pressure, rate, or cumulative production).")] double[] yValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "One of x_values: the sample point at which to calculate the derivative.")] double t,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Smoothing window in natural-log cycles of x: the least separation in ln(x) a neighbour must have from t to be used. L=0 uses adjacent points. Typical: 0.1-0.5. It only engages where the data is sampled finer than L. Requires x>0.")] double smoothing)
    {
        ValidationHelper.ValidateListCountsMatch(xValues, yValues);
        if (xValues.Length < 2) throw new ArgumentOutOfRangeException(nameof(xValues), xValues.Length, "At least 2 data points are required.");
        ValidationHelper.ValidateStrictlyIncreasing(xValues, "x_values");
        if (!(smoothing >= 0)) throw new ArgumentOutOfRangeException(nameof(smoothing), smoothing, "Smoothing must be non-negative.");

        int closestIndex = ValidationHelper.IndexOfSamplePoint(xValues, t, "x_values");
        return BourdetDerivativeCalculator.CalculateSemiLog(xValues, yValues, xValues[closestIndex], smoothing);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.Diag.Beta",
        Description = "Computes the beta diagnostic β = t×D(t) for flow regime identification. β≈0.5: linear flow, β≈0.25: bilinear, β≈1.0: boundary-dominated.")]
    public static double Beta(
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time values, strictly increasing.")] double[] timeValues,
        [ExcelUDFParameter(UnicodeName = "rate", Description = "Production rate values.")] double[] rateValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "One of the time values: the sample at which to compute beta.")] double t,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Smoothing window in natural-log cycles of time: the least separation in ln(time) a neighbour must have from t to be used. L=0 uses adjacent points. Typical: 0.1-0.5.")] double smoothing)
    {
        ValidationHelper.ValidateListCountsMatch(timeValues, rateValues);
        if (timeValues.Length < 2) throw new ArgumentOutOfRangeException(nameof(timeValues), timeValues.Length, "At least 2 data points are required.");
        ValidationHelper.ValidateStrictlyIncreasing(timeValues, "time");
        if (!(smoothing >= 0)) throw new ArgumentOutOfRangeException(nameof(smoothing), smoothing, "Smoothing must be non-negative.");

        int closestIndex = ValidationHelper.IndexOfSamplePoint(timeValues, t, "time");
        double closestTime = timeValues[closestIndex];

        return DeclineDiagnostics.ComputeBeta(timeValues, rateValues, closestTime, smoothing);
    }

    [ExcelUDF(
        UnicodeName = "PO.DCA.Diag.bParam",
        Description = "Computes the time-varying Arps b-parameter. b=0: exponential, 0<b<1: hyperbolic, b=1: harmonic, b>1: transient (unconventional).")]
    public static double BParam(
        [ExcelUDFParameter(UnicodeName = "time", Description = "Time values, strictly increasing.")] double[] timeValues,
        [ExcelUDFParameter(UnicodeName = "rate", Description = "Production rate values.")] double[] rateValues,
        [ExcelUDFParameter(UnicodeName = "t", Description = "One of the time values: the sample at which to compute the b-parameter.")] double t,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Smoothing window in natural-log cycles of time: the least separation in ln(time) a neighbour must have from t to be used. L=0 uses adjacent points. Typical: 0.1-0.5.")] double smoothing)
    {
        ValidationHelper.ValidateListCountsMatch(timeValues, rateValues);
        if (timeValues.Length < 2) throw new ArgumentOutOfRangeException(nameof(timeValues), timeValues.Length, "At least 2 data points are required.");
        ValidationHelper.ValidateStrictlyIncreasing(timeValues, "time");
        if (!(smoothing >= 0)) throw new ArgumentOutOfRangeException(nameof(smoothing), smoothing, "Smoothing must be non-negative.");

        int closestIndex = ValidationHelper.IndexOfSamplePoint(timeValues, t, "time");
        double closestTime = timeValues[closestIndex];

        return DeclineDiagnostics.ComputeBParameter(timeValues, rateValues, closestTime, smoothing);
    }
}
