using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

/// <summary>
/// Initial guess strategy for Arps hyperbolic model.
/// </summary>
public sealed class ArpsInitialGuess : IInitialGuessStrategy
{
    public double DefaultDi { get; }
    public double DefaultB { get; }

    public ArpsInitialGuess(double defaultDi = 0.1, double defaultB = 0.5)
    {
        DefaultDi = defaultDi;
        DefaultB = defaultB;
    }

    public double[] ComputeInitialGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // Only lower is length-checked, but upper needs at least three entries too.
        if (lower.Length < 3) throw new ArgumentException("Arps requires 3 parameters.");

        // qi comes from the peak rate, or 1000 when there are no rates.
        double qi = rate.Count > 0 ? rate.Max() : 1000.0;
        qi = Math.Min(Math.Max(qi, lower[0]), upper[0]);

        // di and b are not estimated from the data; the defaults are only clamped, and the upper
        // bound wins if the bounds cross.
        double di = Math.Min(Math.Max(DefaultDi, lower[1]), upper[1]);
        double b = Math.Min(Math.Max(DefaultB, lower[2]), upper[2]);

        return [qi, di, b];
    }
}
