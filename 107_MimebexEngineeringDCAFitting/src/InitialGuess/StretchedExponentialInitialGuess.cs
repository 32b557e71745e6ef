namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

using Abstractions;

/// <summary>
/// Initial guess strategy for Stretched Exponential Production Decline (SEPD) model parameters.
/// </summary>
public sealed class StretchedExponentialInitialGuess : IInitialGuessStrategy
{
    /// <summary>
    /// Gets the default characteristic time.
    /// </summary>
    public double DefaultTau { get; }

    /// <summary>
    /// Gets the default stretching exponent.
    /// </summary>
    public double DefaultN { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="StretchedExponentialInitialGuess"/> class.
    /// </summary>
    /// <param name="defaultTau">Default characteristic time.</param>
    /// <param name="defaultN">Default stretching exponent.</param>
    public StretchedExponentialInitialGuess(double defaultTau = 1.0, double defaultN = 1.0)
    {
        DefaultTau = defaultTau;
        DefaultN = defaultN;
    }

    /// <summary>
    /// Computes initial guess for SEPD parameters.
    /// </summary>
    public double[] ComputeInitialGuess(IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper)
    {
        // Only the length of lower is checked; upper is indexed up to 2 as well.
        if (lower.Length < 3)
        {
            throw new ArgumentException("SEPD requires 3 parameters.");
        }

        // qi guess: maximum observed rate
        double qiGuess = rate.Count > 0 ? rate.Max() : 1000.0;
        // With no rates, the start is 1000 before it is clamped into the qi bounds.
        qiGuess = Math.Min(Math.Max(qiGuess, lower[0]), upper[0]);

        // tau guess: use provided default
        double tauGuess = Math.Min(Math.Max(DefaultTau, lower[1]), upper[1]);

        // n guess: use provided default
        double nGuess = Math.Min(Math.Max(DefaultN, lower[2]), upper[2]);

        // The guess is returned in the same order as the bounds: qi, tau, n. Neither default is
        // derived from the data.
        return new double[] { qiGuess, tauGuess, nGuess };
    }
}
