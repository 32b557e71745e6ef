using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Represents a single-phase flow model for pressure drop calculations.
/// </summary>
public interface ISinglePhaseFlowModel : IPipeFlowModel
{
    /// <summary>
    /// Calculates the outlet pressure given inlet pressure and flow rate.
    /// </summary>
    /// <param name="inletPressure">Inlet pressure.</param>
    /// <param name="flowRate">Volumetric flow rate.</param>
    /// <returns>The calculated outlet pressure.</returns>
    Pressure OutletPressure(Pressure inletPressure, FlowRate flowRate);

    /// <summary>
    /// Calculates the inlet pressure given outlet pressure and flow rate.
    /// </summary>
    /// <param name="outletPressure">Outlet pressure.</param>
    /// <param name="flowRate">Volumetric flow rate.</param>
    /// <returns>The calculated inlet pressure.</returns>
    Pressure InletPressure(Pressure outletPressure, FlowRate flowRate);
}
