namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

using Abstractions;

/// <summary>
/// Initial guess strategy for Modified Hyperbolic (Robertson) model parameters.
/// </summary>
public sealed class ModifiedHyperbolicInitialGuess : IInitialGuessStrategy
{
    /// <summary>
    /// Gets the default initial decline rate guess.
    /// </summary>
    public double DefaultDi { get; }

    /// <summary>
    /// Gets the default b-parameter guess.
    /// </summary>
    public double DefaultB { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ModifiedHyperbolicInitialGuess"/> class.
    /// </summary>
    /// <param name="defaultDi">Default initial decline rate (e.g., 0.1 for 10%/time).</param>
    /// <param name="defaultB">Default b-parameter (0-1).</param>
    public ModifiedHyperbolicInitialGuess(double defaultDi = 0.1, double defaultB = 0.5)
    {
        // No range check is made here; both defaults are clamped into the bounds when a guess is
        // computed.
        DefaultDi = defaultDi;
        DefaultB = defaultB;
    }

    /// <summary>
    /// Computes initial guess for Modified Hyperbolic parameters [qi, diMmem, tmem, b].
    /// </summary>
    public double[] ComputeInitialGuess(IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper)
    {
        // Only the length of lower is checked; upper is indexed up to 3 as well.
        if (lower.Length < 4)
        {
            throw new ArgumentException("Modified Hyperbolic requires 4 parameters.");
        }

        // qi guess: maximum observed rate
        double qiGuess = rate.Count > 0 ? rate.Max() : 1000.0;
        // With no rates, the start is 1000 before it is clamped into the qi bounds.
        qiGuess = Math.Min(Math.Max(qiGuess, lower[0]), upper[0]);

        // diMmem: use default decline rate
        double diMmemGuess = Math.Min(Math.Max(DefaultDi, lower[1] + 1e-6), upper[1]);

        // tmem: should be less than diMmem to allow Arps region
        // Use half of diMmem as starting point
        double tmemGuess = 0.5 * diMmemGuess;
        // The upper limit is the smaller of upper[2] and a hair below diMmem, and it is applied
        // last, so tmem stays below diMmem even over lower[2]. For example, the defaults give
        // diMmem 0.1 and tmem 0.05.
        tmemGuess = Math.Min(Math.Max(tmemGuess, lower[2]), Math.Min(upper[2], diMmemGuess - 1e-6));

        // The guess is returned in the same order as the bounds: qi, diMmem, tmem, b.
        double bGuess = Math.Min(Math.Max(DefaultB, lower[3]), upper[3]);

        return new double[] { qiGuess, diMmemGuess, tmemGuess, bGuess };
    }
}
