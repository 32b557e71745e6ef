namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

using Abstractions;

/// <summary>
/// Initial guess strategy for transient hyperbolic model (THM) parameters.
/// </summary>
public sealed class ThmInitialGuess : IInitialGuessStrategy
{
    /// <summary>
    /// Gets the default initial Arps b-factor guess.
    /// </summary>
    public double DefaultBi { get; }

    /// <summary>
    /// Gets the default final Arps b-factor guess.
    /// </summary>
    public double DefaultBf { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ThmInitialGuess"/> class.
    /// </summary>
    /// <param name="defaultBi">Default initial b-factor.</param>
    /// <param name="defaultBf">Default final b-factor.</param>
    public ThmInitialGuess(double defaultBi = 2.0, double defaultBf = 0.5)
    {
        DefaultBi = defaultBi;
        DefaultBf = defaultBf;
    }

    /// <summary>
    /// Computes initial guess for THM parameters [qi, di, bi, bf, tLinear].
    /// </summary>
    public double[] ComputeInitialGuess(IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper)
    {
        if (lower.Length < 5)
        {
            throw new ArgumentException("THM requires 5 parameters.");
        }

        // qi guess: maximum observed rate
        double qiGuess = rate.Count > 0 ? rate.Max() : 1000.0;
        // With no rates, the start is 1000 before it is clamped into the qi bounds.
        qiGuess = Math.Min(Math.Max(qiGuess, lower[0]), upper[0]);

        // di guess: estimate from early decline
        double diGuess = EstimateInitialDecline(time, rate);
        diGuess = Math.Min(Math.Max(diGuess, lower[1]), upper[1]);

        // bi guess: provided default
        double biGuess = Math.Min(Math.Max(DefaultBi, lower[2]), upper[2]);

        // bf guess: should be <= bi
        double bfGuess = Math.Min(DefaultBf, biGuess);
        // bf is first held at or below bi, then clamped into its own bounds. The bounds win when
        // they conflict.
        bfGuess = Math.Min(Math.Max(bfGuess, lower[3]), upper[3]);

        // tLinear guess: estimate based on data duration
        double tLinearGuess = EstimateEndOfLinearFlow(time, rate);
        // The guess is returned in the order qi, di, bi, bf, tLinear, which must match the order
        // of the bounds.
        tLinearGuess = Math.Min(Math.Max(tLinearGuess, lower[4]), upper[4]);

        return new double[] { qiGuess, diGuess, biGuess, bfGuess, tLinearGuess };
    }

    /// <summary>
    /// Estimates initial decline rate from first few data points.
    /// </summary>
    private static double EstimateInitialDecline(IReadOnlyList<double> time, IReadOnlyList<double> rate)
    {
        if (rate.Count < 2 || time.Count < 2)
        {
            return 0.01;  // Default low decline
        }

        // Use first two points to estimate decline
        double q1 = rate[0];
        // After the count check above, this index is always 1.
        double q2 = rate[Math.Min(1, rate.Count - 1)];
        double dt = time[Math.Min(1, time.Count - 1)] - time[0];

        // A non-positive rate would break the logarithm, and a non-increasing time would break the
        // division.
        if (q1 <= 0 || q2 <= 0 || dt <= 0)
        {
            return 0.01;
        }

        // Exponential decline estimate: q2/q1 = exp(-di * dt)
        double ratio = q2 / q1;
        // A flat or rising rate would give a zero or negative decline, so the low default is used
        // instead.
        if (ratio >= 1.0 || ratio <= 0)
        {
            return 0.01;
        }

        // For example, rates 100 then 90 over a step of 1 give -ln 0.9, about 0.105. The result is
        // clamped to [1e-6, 1].
        double di = -Math.Log(ratio) / dt;
        return Math.Max(1e-6, Math.Min(di, 1.0));
    }

    /// <summary>
    /// Estimates end of linear flow as a fraction of data range.
    /// </summary>
    private static double EstimateEndOfLinearFlow(IReadOnlyList<double> time, IReadOnlyList<double> rate)
    {
        if (time.Count == 0)
        {
            return 365.0;
        }

        // Estimate end of linear flow as 1/3 of data duration
        double dataDuration = time.Max();
        // This uses the latest time, not the span of the data. For example, 600 gives 200, 1500 is
        // capped at 365, and 60 is raised to 30.
        return Math.Max(Math.Min(dataDuration / 3.0, 365.0), 30.0);
    }
}
