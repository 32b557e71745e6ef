namespace Mimebex.Engineering.RTA;

/// <summary>
/// Discrete running average and semilog derivative over a time axis, on the same quadrature as
/// <see cref="BlasingameQuadrature"/>: the first node takes the rectangle from the origin, later
/// nodes add the trapezoid of their interval, and each running sum is divided by the node's time.
/// </summary>
internal static class DiscreteSeries
{
    /// <summary>The running time-average of <paramref name="values"/> up to each node.</summary>
    internal static double[] CumulativeAverage(IReadOnlyList<double> time, IReadOnlyList<double> values)
    {
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(values);
        int n = time.Count;
        if (n != values.Count)
            throw new ArgumentException("Time and values must have the same length.");

        var average = new double[n];
        double previousTime = 0d;
        double previousValue = n > 0 ? values[0] : 0d;
        double running = 0d;
        for (int i = 0; i < n; i++)
        {
            double t = time[i];
            double value = values[i];
            if (!double.IsFinite(t) || t <= previousTime)
                throw new ArgumentException("Time must be finite and strictly increasing for the running average.", nameof(time));
            if (!double.IsFinite(value))
                throw new ArgumentException("Values must be finite for the running average.", nameof(values));

            // Example: t = 1, 3 and values 2, 4 give sums 2 and 2 + 3·2 = 8, so 2 and 8/3.
            running = i == 0 ? value * t : running + 0.5d * (value + previousValue) * (t - previousTime);
            average[i] = running / t;
            previousTime = t;
            previousValue = value;
        }

        return average;
    }

    /// <summary>
    /// The semilog derivative (I<sub>i+1</sub> − I<sub>i−1</sub>)/ln(t<sub>i+1</sub>/t<sub>i−1</sub>),
    /// central in the interior and one-sided at the endpoints.
    /// </summary>
    internal static double[] SemiLogDerivative(IReadOnlyList<double> time, IReadOnlyList<double> values)
    {
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(values);
        int n = time.Count;
        if (n != values.Count)
            throw new ArgumentException("Time and values must have the same length.");
        if (n < 2)
            throw new ArgumentException("A semilog derivative needs at least two samples.", nameof(values));

        var derivative = new double[n];
        for (int i = 0; i < n; i++)
        {
            int left = i == 0 ? 0 : i - 1;
            int right = i == n - 1 ? n - 1 : i + 1;
            double logRatio = Math.Log(time[right]) - Math.Log(time[left]);
            if (!double.IsFinite(logRatio) || logRatio == 0d)
                throw new ArgumentException("Time must be positive and strictly ordered for the semilog derivative.", nameof(time));
            derivative[i] = (values[right] - values[left]) / logRatio;
        }

        return derivative;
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
