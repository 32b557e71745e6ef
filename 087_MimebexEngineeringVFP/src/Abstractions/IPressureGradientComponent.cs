using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Single additive term in a multi-phase pressure gradient.
/// </summary>
/// <remarks>
/// Each component contributes one physical term to the composite pressure drop
/// (kinetic energy change, hydrostatic head, friction). The composite
/// <see cref="PressureGradient"/> for a multi-phase flow model sums the outputs
/// of its configured components.
/// </remarks>
public interface IPressureGradientComponent
{
    /// <summary>
    /// Calculates this component's pressure-gradient contribution.
    /// </summary>
    PressureGradient Calculate(FlowConditions conditions);
}
