using System;

namespace Mimebex.Engineering.MC.Distributions;

/// <summary>
/// Interface for probability distributions.
/// </summary>
public interface IDistribution
{
    /// <summary>
    /// Samples a value from the distribution.
    /// </summary>
    /// <param name="random">Random number generator.</param>
    /// <returns>A sampled value.</returns>
    double Sample(Random random);
    
    /// <summary>
    /// Gets the expected value (mean) of the distribution.
    /// </summary>
    double Mean { get; }
    
    /// <summary>
    /// Gets the standard deviation of the distribution.
    /// </summary>
    double StdDev { get; }
    
    /// <summary>
    /// Calculates the inverse CDF (quantile) for a probability.
    /// </summary>
    /// <param name="p">Probability (0 to 1).</param>
    /// <returns>The quantile value.</returns>
    double InverseCDF(double p);
}
