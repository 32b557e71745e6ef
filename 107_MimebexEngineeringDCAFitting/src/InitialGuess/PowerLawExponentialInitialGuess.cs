namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

using Abstractions;

/// <summary>
/// Initial guess strategy for Power Law Exponential model parameters.
/// </summary>
public sealed class PowerLawExponentialInitialGuess : IInitialGuessStrategy
{
    /// <summary>
    /// Gets the default tangent decline rate at infinity.
    /// </summary>
    public double DefaultDi { get; }

    /// <summary>
    /// Gets the default exponent N.
    /// </summary>
    public double DefaultN { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PowerLawExponentialInitialGuess"/> class.
    /// </summary>
    /// <param name="defaultDi">Default tangent decline rate at infinity.</param>
    /// <param name="defaultN">Default exponent N.</param>
    public PowerLawExponentialInitialGuess(double defaultDi = 0.2, double defaultN = 0.5)
    {
        // No range check is made here; both defaults are clamped into the bounds when a guess is
        // computed.
        DefaultDi = defaultDi;
        DefaultN = defaultN;
    }

    /// <summary>
    /// Computes initial guess for Power Law Exponential parameters [qi, diInfTan, di, n].
    /// </summary>
    public double[] ComputeInitialGuess(IReadOnlyList<double> time, IReadOnlyList<double> rate, double[] lower, double[] upper)
    {
        if (lower.Length < 4)
        {
            throw new ArgumentException("PLE requires 4 parameters.");
        }

        // qi guess: maximum observed rate
        double qiGuess = rate.Count > 0 ? rate.Max() : 1000.0;
        // With no rates, the start is 1000 before it is clamped into the qi bounds.
        qiGuess = Math.Min(Math.Max(qiGuess, lower[0]), upper[0]);

        // diInfTan guess: tangent decline rate at infinity
        double diInfTanGuess = Math.Min(Math.Max(DefaultDi, lower[1]), upper[1]);

        // di guess: at most 0.1 and kept below diInfTan
        double diGuess = Math.Min(0.1, diInfTanGuess - 1e-6);
        // The bound clamp runs last, so lower[2] and upper[2] override the cap below diInfTan. For
        // example, the defaults give diInfTan 0.2 and di 0.1. A diInfTan of 0.05 gives di
        // 0.049999.
        diGuess = Math.Min(Math.Max(diGuess, lower[2]), upper[2]);

        double nGuess = Math.Min(Math.Max(DefaultN, lower[3]), upper[3]);

        // The guess is returned in the same order as the bounds: qi, diInfTan, di, n.
        return new double[] { qiGuess, diInfTanGuess, diGuess, nGuess };
    }
}
