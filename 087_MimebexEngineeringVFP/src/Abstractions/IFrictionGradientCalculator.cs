using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Interface for calculating friction-driven pressure traverse.
/// </summary>
/// <remarks>
/// Returns the frictional component of the pressure traverse as a
/// <see cref="PressureGradient"/> (Pa/m). The terms included in the value are
/// correlation-specific.
/// </remarks>
public interface IFrictionGradientCalculator
{
    /// <summary>
    /// Calculates the friction-driven pressure traverse for multi-phase flow conditions.
    /// </summary>
    /// <param name="conditions">The flow conditions including flow rates, fluid properties, and geometry.</param>
    /// <returns>The friction-driven pressure gradient, in pascals per metre.</returns>
    PressureGradient Calculate(FlowConditions conditions);
}
