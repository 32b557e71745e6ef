using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Interface for calculating friction factors for pipe flow.
/// </summary>
public interface ISinglePhaseFrictionFactorCalculator
{
    /// <summary>
    /// Calculates the friction factor for the given Reynolds number and roughness.
    /// </summary>
    /// <param name="reynoldsNumber">The Reynolds number.</param>
    /// <param name="roughness">The roughness of the pipe.</param>
    /// <returns>The calculated friction factor (dimensionless).</returns>
    FrictionFactor Calculate(
        ReynoldsNumber reynoldsNumber,
        Roughness roughness);
}
