using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

/// <summary>
/// Initial guess strategy for Extended Exponential Decline Curve Analysis (EEDCA) model.
/// </summary>
public sealed class ExtendedExponentialInitialGuess : IInitialGuessStrategy
{
    public double DefaultBetaL { get; }
    public double DefaultN { get; }

    public ExtendedExponentialInitialGuess(double defaultBetaL = 0.001, double defaultN = 0.5)
    {
        DefaultBetaL = defaultBetaL;
        DefaultN = defaultN;
    }

    public double[] ComputeInitialGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // Only lower is length-checked, but upper needs at least four entries.
        if (lower.Length < 4) throw new ArgumentException("EEDCA requires 4 parameters.");

        // qi = max observed rate
        double qi = rate.Count > 0 ? rate.Max() : 1000.0;
        qi = Math.Min(Math.Max(qi, lower[0]), upper[0]);

        // Estimate beta_L from data slope (decline rate)
        double betaL = DefaultBetaL;
        // betaL is the decline from the middle sample to the last. Example: 500 falling to 250
        // over 100 time units gives ln 2/100 ≈ 0.0069.
        if (rate.Count > 2)
        {
            int end = rate.Count - 1;
            int mid = rate.Count / 2;
            if (rate[end] > 0 && time[end] > time[mid])
            {
                double rateRatio = rate[end] / rate[mid];
                if (rateRatio > 0 && rateRatio < 1)
                {
                    betaL = -Math.Log(rateRatio) / (time[end] - time[mid]);
                }
            }
        }
        betaL = Math.Min(Math.Max(betaL, lower[1]), upper[1]);

        // n: default exponent within bounds
        double n = Math.Min(Math.Max(DefaultN, lower[3]), upper[3]);

        // delta_G: scaled from beta_L
        double deltaG = betaL * 5.0;
        deltaG = Math.Min(Math.Max(deltaG, lower[2]), upper[2]);

        return [qi, betaL, deltaG, n];
    }
}
