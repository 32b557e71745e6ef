using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Interface for calculating friction factor in multi-phase flow.
/// </summary>
public interface IFrictionFactorCalculator
{
    /// <summary>
    /// Calculates the friction factor for multi-phase flow conditions.
    /// </summary>
    /// <param name="conditions">The flow conditions.</param>
    /// <returns>The calculated friction factor.</returns>
    FrictionFactor Calculate(FlowConditions conditions);
}
