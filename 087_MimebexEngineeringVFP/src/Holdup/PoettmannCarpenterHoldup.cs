using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Poettmann and Carpenter holdup correlation. This implementation models the original method's
/// no-slip liquid holdup path, which has no progressive flow-pattern transitions.
/// </summary>
/// <remarks>
/// Base no-slip holdup: Hl = Ql / (Qg + Ql)
/// </remarks>
public class PoettmannCarpenterHoldup : ILiquidHoldupCalculator
{
    /// <summary>
    /// Calculates in-situ liquid holdup using the Poettmann-Carpenter no-slip method.
    /// </summary>
    /// <param name="state">Current fluid state</param>
    /// <param name="flow">Actual velocities</param>
    /// <param name="pipe">Pipe geometry</param>
    /// <param name="pressure">Current pressure at node boundary</param>
    /// <returns>Liquid holdup as fraction (0-1)</returns>
    public double Calculate(VfpFluidState state, FlowVelocities flow, Pipe pipe, Pressure? pressure)
    {
        // Poettmann-Carpenter uses simple no-slip model
        return flow.LiquidInputFraction;
    }

    /// <summary>
    /// Gets the flow pattern name for debugging/logging
    /// </summary>
    public string GetFlowPattern(VfpFluidState state, FlowVelocities flow, Pipe pipe)
        => "PoettmannCarpenter:NoSlip";
}
