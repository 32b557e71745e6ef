using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

/// <summary>
/// Initial guess strategy for Duong's decline model.
/// Uses typical defaults; qi is estimated from data.
/// </summary>
public sealed class DuongInitialGuess : IInitialGuessStrategy
{
    public double DefaultA { get; }
    public double DefaultM { get; }

    public DuongInitialGuess(double defaultA = 2.5, double defaultM = 1.0)
    {
        DefaultA = defaultA;
        DefaultM = defaultM;
    }

    public double[] ComputeInitialGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // Only lower is length-checked, but upper needs at least three entries.
        if (lower.Length < 4) throw new ArgumentException("Duong requires 4 parameters.");

        // qi is not clamped itself; it only seeds qt, which is clamped to the bounds at index 2.
        double qi = rate.Count > 0 ? rate.Max() : 1000.0;

        double a = Math.Min(Math.Max(DefaultA, lower[0]), upper[0]);
        double m = Math.Min(Math.Max(DefaultM, lower[1]), upper[1]);
        double qt = Math.Min(Math.Max(qi, lower[2]), upper[2]);
        // qmin always starts at its lower bound.
        double qmin = lower[3];

        return [a, m, qt, qmin];
    }
}
