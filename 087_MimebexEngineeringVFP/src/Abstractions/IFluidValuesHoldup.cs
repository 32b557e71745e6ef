/*
 * Internal contract that computes a holdup value as a double from fluid, flow, pipe and pressure.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Abstractions;

internal interface IFluidValuesHoldup
{
    Type ImplementedBy { get; }

    /// <summary>
    /// The in modifier passes fluid by read-only reference, so implementations cannot reassign it.
    /// </summary>
    double Calculate(
        in FluidValues fluid,
        FlowVelocities flow,
        Pipe pipe,
        Pressure pressure);
}
