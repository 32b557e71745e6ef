namespace Mimebex.Engineering.DCA.Diagnostics;

/// <summary>
/// Flow-regime diagnostics of a rate history, from Bourdet derivatives of ln q.
/// </summary>
public static class DeclineDiagnostics
{
    /// <summary>
    /// β = t·D(t) = -d ln q / d ln t at the sample <paramref name="time"/>. A power law
    /// q ∝ t^-β gives β exactly: 0.5 for linear flow, 0.25 for bilinear flow.
    /// </summary>
    public static double ComputeBeta(IReadOnlyList<double> timeValues, IReadOnlyList<double> rateValues, double time, double smoothing)
        => -BourdetDerivative.CalculateSemiLog(timeValues, LogRates(rateValues), time, smoothing);

    /// <summary>
    /// Arps b(t) = d(1/D)/dt at the sample <paramref name="time"/>, with D = -d ln q/dt at each
    /// sample. Constant for an Arps hyperbolic history: b.
    /// </summary>
    public static double ComputeBParameter(IReadOnlyList<double> timeValues, IReadOnlyList<double> rateValues, double time, double smoothing)
    {
        var logRates = LogRates(rateValues);
        var lossRatio = new double[timeValues.Count];
        for (int k = 0; k < timeValues.Count; k++)
        {
            lossRatio[k] = -1.0 / BourdetDerivative.Calculate(timeValues, logRates, timeValues[k], smoothing);
        }
        return BourdetDerivative.Calculate(timeValues, lossRatio, time, smoothing);
    }

    private static double[] LogRates(IReadOnlyList<double> rateValues)
    {
        if (rateValues.Any(q => !(q > 0)))
            throw new ArgumentOutOfRangeException(nameof(rateValues), "Rates must be positive.");
        return [.. rateValues.Select(q => Math.Log(q))];
    }
}
