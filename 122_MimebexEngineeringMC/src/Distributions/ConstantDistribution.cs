namespace Mimebex.Engineering.MC.Distributions;

/// <summary>
/// Zero-variance distribution that always samples to a fixed value.
///
/// Use this to hold an assumption fixed where callers expect distributional input.
/// </summary>
public record ConstantDistribution(double Value) : IDistribution
{
    public double Mean => Value;
    public double StdDev => 0.0;

    /// <summary>
    /// Takes no draws from random, so the generator's state is left as it was.
    /// </summary>
    public double Sample(Random random) => Value;

    /// <summary>
    /// Every p, including 0 and 1, maps to Value.
    /// </summary>
    public double InverseCDF(double p) => Value;
}
