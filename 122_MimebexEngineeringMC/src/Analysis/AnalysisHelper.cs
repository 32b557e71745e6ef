/*
 * Turns the sampled outputs and inputs held in SimulationResults into chart-ready data: histogram
 * bins, CDF points, tornado sensitivity items, convergence snapshots and threshold probabilities.
 * Each public method that takes results and an output name first fetches that output's values
 * through GetOutput, and the histogram and CDF overloads then pass the raw array on to their array
 * versions. Private helpers for correlation, percentile and sample standard deviation feed the
 * tornado and convergence methods. No state is kept between calls, and results come back as the
 * records declared at the end of the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Engineering.MC.Analysis;

/// <summary>
/// Provides helper methods for simulation analysis.
/// </summary>
public static class AnalysisHelper
{
    /// <summary>
    /// Generates histogram data for an output.
    /// </summary>
    public static HistogramBin[] GenerateHistogram(
        SimulationResults results,
        string outputName,
        int bins = 20)
    {
        double[] values = results.GetOutput(outputName);
        return GenerateHistogram(values, bins);
    }
    
    /// <summary>
    /// Generates histogram data from an array of values.
    /// </summary>
    public static HistogramBin[] GenerateHistogram(double[] values, int bins = 20)
    {
        if (values.Length == 0)
        {
            return Array.Empty<HistogramBin>();
        }
        
        double min = values.Min();
        double max = values.Max();
        double range = max - min;
        
        // When every value is equal, a zero range would give a zero bin width, so one bin holding
        // all values with probability 1 is returned instead.
        if (range == 0)
        {
            return new[] { new HistogramBin(min, max, values.Length, 1.0) };
        }
        
        // For example, min 0, max 10 and 20 bins give a width of 0.5, so bin 3 spans 1.5 to 2.0.
        double binWidth = range / bins;
        var histogram = new HistogramBin[bins];
        
        for (int i = 0; i < bins; i++)
        {
            double binMin = min + i * binWidth;
            double binMax = min + (i + 1) * binWidth;
            // Bins are half-open, including their lower edge and excluding their upper one, except
            // the last bin, which also includes its upper edge so the maximum value is counted.
            // Every bin rescans all values, so the cost grows with bins times values.
            int count = values.Count(v => v >= binMin && (i == bins - 1 ? v <= binMax : v < binMax));
            histogram[i] = new HistogramBin(binMin, binMax, count, (double)count / values.Length);
        }
        
        return histogram;
    }
    
    /// <summary>
    /// Generates cumulative distribution function data.
    /// </summary>
    public static CdfPoint[] GenerateCdf(SimulationResults results, string outputName, int points = 100)
    {
        double[] values = results.GetOutput(outputName);
        return GenerateCdf(values, points);
    }
    
    /// <summary>
    /// Generates CDF from an array of values.
    /// </summary>
    public static CdfPoint[] GenerateCdf(double[] values, int points = 100)
    {
        if (values.Length == 0)
        {
            return Array.Empty<CdfPoint>();
        }
        
        double[] sorted = values.OrderBy(v => v).ToArray();
        var cdf = new CdfPoint[points];
        
        for (int i = 0; i < points; i++)
        {
            double p = (i + 1.0) / points;
            // Each point is taken directly from the sorted array, with no interpolation. With 1000
            // values and 100 points, the first point has p 0.01 and index (int)9.99 = 9, and the
            // last has p 1 and index 999, which is the maximum.
            int index = (int)(p * (sorted.Length - 1));
            cdf[i] = new CdfPoint(sorted[index], p);
        }
        
        return cdf;
    }
    
    /// <summary>
    /// Generates tornado diagram data (parameter sensitivity).
    /// </summary>
    public static TornadoItem[] GenerateTornado(SimulationResults results, string outputName)
    {
        double[] outputValues = results.GetOutput(outputName);
        // Impacts below are percentages of this mean output, so a mean of zero makes those
        // divisions produce infinity or NaN.
        double baseline = outputValues.Average();
        
        var items = new List<TornadoItem>();
        
        for (int i = 0; i < results.InputNames.Length; i++)
        {
            double[] inputValues = results.GetInput(i);
            double correlation = CalculateCorrelation(inputValues, outputValues);
            
            // Simple approximation: compare average outputs for the lowest and highest 10% of inputs
            var indexed = inputValues.Select((v, idx) => (Value: v, Index: idx)).ToArray();
            // Each input is sorted together with its original index, so the output from the same
            // iteration can be looked up afterwards.
            var sortedInput = indexed.OrderBy(x => x.Value).ToArray();
            
            // Integer division takes one tenth of the samples from each end, for example 100 of
            // 1000. With fewer than 10 samples both sets are empty, and Average then throws
            // InvalidOperationException.
            var lowInputIndices = sortedInput.Take(sortedInput.Length / 10).Select(x => x.Index);
            var highInputIndices = sortedInput.TakeLast(sortedInput.Length / 10).Select(x => x.Index);
            
            double avgLowOutput = lowInputIndices.Select(idx => outputValues[idx]).Average();
            double avgHighOutput = highInputIndices.Select(idx => outputValues[idx]).Average();
            
            double lowImpact = (avgLowOutput - baseline) / baseline * 100;
            double highImpact = (avgHighOutput - baseline) / baseline * 100;
            // For example, a low impact of -5% and a high impact of +8% give a swing of 13.
            double swing = Math.Abs(highImpact - lowImpact);
            
            items.Add(new TornadoItem(
                results.InputNames[i],
                lowImpact,
                highImpact,
                swing,
                correlation
            ));
        }
        
        // Items are ordered by largest swing first, so the most influential inputs lead the
        // diagram.
        return items.OrderByDescending(x => x.Swing).ToArray();
    }
    
    /// <summary>
    /// Checks convergence of the simulation.
    /// </summary>
    public static ConvergencePoint[] CheckConvergence(
        SimulationResults results,
        string outputName,
        int[]? checkPoints = null)
    {
        double[] values = results.GetOutput(outputName);
        // The Where below drops any checkpoint larger than the sample count, so with 3000 values
        // only 1000 and 3000 remain. Duplicate checkpoints are kept, so with exactly 10000 values
        // that count appears twice.
        checkPoints ??= new[] { 1000, 5000, 10000, values.Length };
        
        return checkPoints
            .Where(n => n <= values.Length)
            .Select(n =>
            {
                // Prefixes are taken in sample order, so each point shows the statistics after the
                // first n iterations.
                double[] subset = values.Take(n).ToArray();
                double p50 = CalculatePercentile(subset, 50);
                double mean = subset.Average();
                double stdDev = CalculateStdDev(subset);
                
                return new ConvergencePoint(n, mean, stdDev, p50);
            })
            .ToArray();
    }
    
    /// <summary>
    /// Calculates the probability of exceeding a threshold.
    /// </summary>
    public static double ProbabilityAbove(SimulationResults results, string outputName, double threshold)
    {
        double[] values = results.GetOutput(outputName);
        // An empty output gives 0/0 in double arithmetic, which is NaN, not an exception.
        return (double)values.Count(v => v > threshold) / values.Length;
    }
    
    /// <summary>
    /// Calculates the probability of being below a threshold.
    /// </summary>
    public static double ProbabilityBelow(SimulationResults results, string outputName, double threshold)
    {
        double[] values = results.GetOutput(outputName);
        return (double)values.Count(v => v < threshold) / values.Length;
    }
    
    /// <summary>
    /// Computes the Pearson correlation from deviation sums. It returns 0 for arrays of different
    /// lengths, for empty arrays, and when either series has zero variance.
    /// </summary>
    private static double CalculateCorrelation(double[] x, double[] y)
    {
        if (x.Length != y.Length || x.Length == 0)
        {
            return 0;
        }
        
        int n = x.Length;
        double meanX = x.Average();
        double meanY = y.Average();
        
        double sumXY = 0, sumX2 = 0, sumY2 = 0;
        for (int i = 0; i < n; i++)
        {
            double dx = x[i] - meanX;
            double dy = y[i] - meanY;
            sumXY += dx * dy;
            sumX2 += dx * dx;
            sumY2 += dy * dy;
        }
        
        double denom = Math.Sqrt(sumX2 * sumY2);
        return denom != 0 ? sumXY / denom : 0;
    }
    
    private static double CalculatePercentile(double[] values, double percentile)
    {
        double[] sorted = values.OrderBy(v => v).ToArray();
        // Linear interpolation between neighbouring ranks. With 5 values the 50th percentile has
        // index 2 and is read exactly, while with 4 values the index is 1.5, giving the midpoint
        // of sorted[1] and sorted[2].
        double index = (percentile / 100.0) * (sorted.Length - 1);
        int lower = (int)Math.Floor(index);
        int upper = (int)Math.Ceiling(index);
        
        if (lower == upper || upper >= sorted.Length)
        {
            return sorted[lower];
        }
        
        double weight = index - lower;
        return sorted[lower] * (1 - weight) + sorted[upper] * weight;
    }
    
    private static double CalculateStdDev(double[] values)
    {
        if (values.Length < 2)
        {
            return 0;
        }
        
        double mean = values.Average();
        double sumSquaredDiff = values.Sum(v => (v - mean) * (v - mean));
        // The n - 1 divisor gives the sample standard deviation, which is why fewer than two
        // values return 0 above.
        return Math.Sqrt(sumSquaredDiff / (values.Length - 1));
    }
}

/// <summary>
/// A point on a CDF curve.
/// </summary>
public record CdfPoint(double Value, double Probability);

/// <summary>
/// A bin in a histogram.
/// </summary>
public record HistogramBin(double Min, double Max, int Count, double Probability);

/// <summary>
/// A point in convergence analysis.
/// </summary>
public record ConvergencePoint(int Iterations, double Mean, double StdDev, double P50);

/// <summary>
/// An item in a tornado diagram.
/// </summary>
public record TornadoItem(string Parameter, double LowImpactPercent, double HighImpactPercent, double Swing, double Correlation);
