using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Interface for calculating liquid holdup in multi-phase flow.
/// </summary>
/// <remarks>
/// Liquid holdup is the fraction of the pipe cross-sectional area occupied by liquid.
/// It differs from the no-slip liquid holdup (input liquid fraction) due to phase slip.
/// </remarks>
public interface ILiquidHoldupCalculator
{
    /// <summary>
    /// Calculates the liquid holdup for multi-phase flow.
    /// </summary>
    /// <param name="state">The physical/PVT fluid state at the given conditions.</param>
    /// <param name="flow">The surface and mixture flow velocities.</param>
    /// <param name="pipe">The pipe geometry.</param>
    /// <param name="pressure">The pressure at which to calculate.</param>
    /// <returns>The calculated liquid holdup (0 to 1).</returns>
    double Calculate(VfpFluidState state, FlowVelocities flow, Pipe pipe, Pressure pressure);

    /// <summary>
    /// Gets the flow pattern classification for the given conditions.
    /// </summary>
    /// <param name="state">The fluid state at the given conditions.</param>
    /// <param name="flow">The surface and mixture flow velocities.</param>
    /// <param name="pipe">The pipe geometry.</param>
    /// <returns>Flow pattern string.</returns>
    string GetFlowPattern(VfpFluidState state, FlowVelocities flow, Pipe pipe);
}
