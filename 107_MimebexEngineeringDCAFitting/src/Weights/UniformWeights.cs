using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Weights;

/// <summary>
/// Weight strategy that assigns equal weight to all observations.
/// </summary>
public sealed class UniformWeights : IWeightStrategy
{
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly UniformWeights Instance = new();

    /// <summary>
    /// The private constructor limits the type to the shared Instance.
    /// </summary>
    private UniformWeights()
    { }

    /// <summary>
    /// Computes uniform weights of 1.0 for all observations.
    /// </summary>
    /// <param name="time">Time values.</param>
    /// <param name="rate">Rate values.</param>
    /// <param name="predicted">Predicted rates (not used).</param>
    /// <returns>Weights array with all values set to 1.0.</returns>
    public double[] ComputeWeights(
        IReadOnlyList<double> time,
        IReadOnlyList<double> rate,
        IReadOnlyList<double>? predicted = null)
    {
        // The length follows time, and rates are ignored, so both lists should have the same
        // count.
        var weights = new double[time.Count];
        Array.Fill(weights, 1.0);
        return weights;
    }
}
