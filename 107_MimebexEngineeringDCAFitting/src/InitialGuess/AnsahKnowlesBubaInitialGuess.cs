using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

/// <summary>
/// Initial guess strategy for Ansah-Knowles-Buba model.
/// Since closed-form solutions are complex, returns defaults based on typical values.
/// </summary>
public sealed class AnsahKnowlesBubaInitialGuess : IInitialGuessStrategy
{
    public double DefaultAlpha { get; }
    public double DefaultBeta { get; }

    public AnsahKnowlesBubaInitialGuess(double defaultAlpha = 1.0, double defaultBeta = 0.5)
    {
        DefaultAlpha = defaultAlpha;
        DefaultBeta = defaultBeta;
    }

    public double[] ComputeInitialGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // Only lower is length-checked, but upper is indexed the same way and needs at least three
        // entries too.
        if (lower.Length < 3) throw new ArgumentException("AKB requires 3 parameters.");

        // An empty rate series falls back to 1000 before clamping.
        double qi = rate.Count > 0 ? rate.Max() : 1000.0;
        // The lower bound is applied first and the upper bound last, so the upper bound wins if
        // the bounds cross.
        qi = Math.Min(Math.Max(qi, lower[0]), upper[0]);

        double alpha = Math.Min(Math.Max(DefaultAlpha, lower[1]), upper[1]);
        double beta = Math.Min(Math.Max(DefaultBeta, lower[2]), upper[2]);

        return [qi, alpha, beta];
    }
}
