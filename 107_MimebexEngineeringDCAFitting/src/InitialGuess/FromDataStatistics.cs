using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.InitialGuess;

/// <summary>
/// Computes initial parameter guesses from data statistics.
/// </summary>
public sealed class FromDataStatistics : IInitialGuessStrategy
{
    public int QiIndex { get; }
    public int DiIndex { get; }

    public FromDataStatistics(int qiIndex = 0, int diIndex = 1)
    {
        QiIndex = qiIndex;
        DiIndex = diIndex;
    }

    public double[] ComputeInitialGuess(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        double[] lower,
        double[] upper)
    {
        // Every parameter starts at the midpoint of its bounds; upper must be at least as long as
        // lower.
        var guess = new double[lower.Length];

        for (int i = 0; i < lower.Length; i++)
        {
            guess[i] = (lower[i] + upper[i]) / 2.0;
        }

        // With no rates, the midpoints are returned unchanged.
        if (rate.Count == 0) return guess;

        // A negative or out-of-range index disables that override.
        if (QiIndex >= 0 && QiIndex < guess.Length)
        {
            double maxRate = rate.Max();
            guess[QiIndex] = Math.Min(Math.Max(maxRate, lower[QiIndex]), upper[QiIndex]);
        }

        if (DiIndex >= 0 && DiIndex < guess.Length && time.Count >= 2)
        {
            double declineRate = EstimateDeclineRate(time, rate);
            guess[DiIndex] = Math.Min(Math.Max(declineRate, lower[DiIndex]), upper[DiIndex]);
        }

        return guess;
    }

    private static double EstimateDeclineRate(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate)
    {
        int count = time.Count;
        if (count < 2) return 0.1;

        // Only strictly positive rates are used, so the log below is always defined.
        var validIndices = new List<int>();
        for (int i = 0; i < count; i++)
        {
            if (rate[i] > 0) validIndices.Add(i);
        }

        if (validIndices.Count < 2) return 0.1;

        int firstIdx = validIndices[0];
        int lastIdx = validIndices.Last();

        double dt = time[lastIdx] - time[firstIdx];
        // If the last positive sample is not later than the first, 0.1 is returned.
        if (dt <= 0) return 0.1;

        // Example: 1000 at t = 0 and 100 at t = 23 give ln 10/23 ≈ 0.1. A rising rate goes
        // negative and is clamped up to 1e-6.
        double dq = -Math.Log(rate[lastIdx] / rate[firstIdx]) / dt;
        return Math.Max(1e-6, Math.Min(dq, 1.0));
    }
}
