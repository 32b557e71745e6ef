namespace Mimebex.Eclipse.IO.Summary.Services;

/// <summary>
/// Descriptive statistics of a vector's finite values. Percentiles interpolate linearly between
/// the closest ranks (p·(n−1), as Excel's PERCENTILE.INC); StdDev is the sample deviation (n−1),
/// zero for a single value. Last is the last finite value.
/// </summary>
public sealed record SummaryVectorStatistics(
    int Count, double Min, double Max, double Mean, double Median, double StdDev,
    double P10, double P50, double P90, double Last)
{
    /// <summary>Null when the vector holds no finite value.</summary>
    public static SummaryVectorStatistics? Compute(SummaryVector vector)
    {
        var values = (vector?.Data ?? []).Where(float.IsFinite).Select(v => (double)v).ToArray();
        if (values.Length == 0)
        {
            return null;
        }

        var sorted = values.Order().ToArray();
        var mean = values.Average();
        var variance = values.Length > 1 ? values.Sum(v => (v - mean) * (v - mean)) / (values.Length - 1) : 0;

        return new SummaryVectorStatistics(
            values.Length, sorted[0], sorted[^1], mean, Percentile(sorted, 0.5), Math.Sqrt(variance),
            Percentile(sorted, 0.1), Percentile(sorted, 0.5), Percentile(sorted, 0.9), values[^1]);
    }

    private static double Percentile(double[] sorted, double p)
    {
        var rank = p * (sorted.Length - 1);
        var low = (int)Math.Floor(rank);
        var high = Math.Min(low + 1, sorted.Length - 1);
        return sorted[low] + (rank - low) * (sorted[high] - sorted[low]);
    }
}
