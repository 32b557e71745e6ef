namespace Mimebex.Engineering.RTA;

/// <summary>
/// Discrete running average and semilog derivative over a time axis: the quadrature of
/// <see cref="BlasingameQuadrature"/>, which these delegate to.
/// </summary>
internal static class DiscreteSeries
{
    /// <summary>The running time-average of <paramref name="values"/> up to each node (<see cref="BlasingameQuadrature.RateIntegral"/>).</summary>
    internal static double[] CumulativeAverage(IReadOnlyList<double> time, IReadOnlyList<double> values)
    {
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(values);
        return time.Count == 0 && values.Count == 0 ? [] : BlasingameQuadrature.RateIntegral(time, values);
    }

    /// <summary>
    /// The semilog derivative (I<sub>i+1</sub> − I<sub>i−1</sub>)/ln(t<sub>i+1</sub>/t<sub>i−1</sub>),
    /// central in the interior and one-sided at the endpoints: <see cref="BlasingameQuadrature.RateIntegralDerivative"/>
    /// without its minus sign.
    /// </summary>
    internal static double[] SemiLogDerivative(IReadOnlyList<double> time, IReadOnlyList<double> values)
    {
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(values);
        return Array.ConvertAll(BlasingameQuadrature.RateIntegralDerivative(time, values), d => -d);
    }

    /// <summary>The oil material-balance time (days) and inverse normalized pressure of every sample.</summary>
    internal static void OilAxes(OilDailySeries series, out double[] time, out double[] inverse)
    {
        ArgumentNullException.ThrowIfNull(series);
        time = MaterialBalanceTime.Oil(series);
        inverse = InverseNormalizedPressure.Oil(series);
    }

    /// <summary>The gas material-balance pseudotime (days) and inverse normalized pseudopressure of every sample.</summary>
    internal static void GasAxes(GasDailySeries series, out double[] time, out double[] inverse)
    {
        ArgumentNullException.ThrowIfNull(series);
        time = BlasingameQuadrature.Days(MaterialBalanceTime.Gas(series));
        inverse = InverseNormalizedPressure.Gas(series);
    }
}
