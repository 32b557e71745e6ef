namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

using Abstractions;

/// <summary>
/// Initial guess strategy for Logistic Growth Model parameters.
/// </summary>
public sealed class LogisticGrowthInitialGuess : IInitialGuessStrategy
{
    /// <summary>
    /// Gets the default shape parameter n.
    /// </summary>
    public double DefaultN { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LogisticGrowthInitialGuess"/> class.
    /// </summary>
    /// <param name="defaultN">Default shape parameter.</param>
    public LogisticGrowthInitialGuess(double defaultN = 0.5)
    {
        // No range check is made here; the value is only brought inside the bounds when a guess is
        // computed.
        DefaultN = defaultN;
    }

    /// <summary>
    /// Computes initial guess for LGM parameters [qMax, tHalf, n].
    /// </summary>
    public double[] ComputeInitialGuess(IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper)
    {
        if (lower.Length < 3)
        {
            throw new ArgumentException("LGM requires 3 parameters.");
        }

        // Estimate cumulative at end of data as qMax estimate
        // This is rough - assumes data is far from plateau
        double cumEstimate = 0.0;
        // This is a trapezoid sum of the rate over time. For example, rates 100 and 80 over a step
        // of 10 add 900. With fewer than two samples the sum stays zero, so the qMax guess falls
        // to lower[0].
        for (int i = 1; i < time.Count; i++)
        {
            double dt = time[i] - time[i - 1];
            cumEstimate += (rate[i] + rate[i - 1]) / 2.0 * dt;
        }

        // qMax should be several times cumulative for guess
        double qMaxGuess = Math.Max(cumEstimate * 5.0, lower[0]);
        // The upper bound is applied after the lower one, so it wins if the two bounds cross.
        qMaxGuess = Math.Min(qMaxGuess, upper[0]);

        // tHalf guess: square root of the latest time
        double tHalfGuess = Math.Pow(time.Count > 0 ? time.Max() : 1000.0, 0.5);
        // For example, a latest time of 400 gives 20. With no samples, 1000 is used, which gives
        // about 31.6.
        tHalfGuess = Math.Min(Math.Max(tHalfGuess, lower[1]), upper[1]);

        double nGuess = Math.Min(Math.Max(DefaultN, lower[2]), upper[2]);

        return new double[] { qMaxGuess, tHalfGuess, nGuess };
    }
}
