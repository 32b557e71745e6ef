using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Represents a multi-phase flow model for pressure drop calculations.
/// </summary>
/// <remarks>
/// Multi-phase flow involves simultaneous gas and liquid flow, with complexities
/// arising from flow pattern transitions, liquid holdup, and interphase slip.
/// </remarks>
public interface IMultiPhaseFlowModel : IPipeFlowModel
{
    /// <summary>
    /// Gets the pressure gradient at given liquid and gas flow rates and pressure.
    /// </summary>
    /// <param name="Ql">Liquid volumetric flow rate.</param>
    /// <param name="Qg">Gas volumetric flow rate.</param>
    /// <param name="P">Local pressure.</param>
    /// <returns>The pressure gradient (ΔP/L).</returns>
    PressureGradient PressureGradient(FlowRate Ql, FlowRate Qg, Pressure P);

    /// <summary>
    /// Calculates the temperature-dependent two-phase pressure gradient.
    /// By default the temperature is ignored.
    /// </summary>
    PressureGradient PressureGradient(FlowRate Ql, FlowRate Qg, Pressure P, Temperature T)
        => PressureGradient(Ql, Qg, P);

    /// <summary>
    /// Calculates the outlet pressure given inlet pressure and flow rates.
    /// </summary>
    /// <param name="inletPressure">Inlet pressure.</param>
    /// <param name="Ql">Liquid volumetric flow rate.</param>
    /// <param name="Qg">Gas volumetric flow rate.</param>
    /// <returns>The calculated outlet pressure.</returns>
    Pressure OutletPressure(Pressure inletPressure, FlowRate Ql, FlowRate Qg);

    /// <summary>
    /// Calculates the inlet pressure given outlet pressure and flow rates.
    /// </summary>
    /// <param name="outletPressure">Outlet pressure.</param>
    /// <param name="Ql">Liquid volumetric flow rate.</param>
    /// <param name="Qg">Gas volumetric flow rate.</param>
    /// <returns>The calculated inlet pressure.</returns>
    Pressure InletPressure(Pressure outletPressure, FlowRate Ql, FlowRate Qg);

    /// <summary>
    /// Gets the predominant flow pattern for the given conditions.
    /// </summary>
    /// <param name="Ql">Liquid volumetric flow rate.</param>
    /// <param name="Qg">Gas volumetric flow rate.</param>
    /// <param name="P">Pressure.</param>
    /// <returns>A string describing the flow pattern.</returns>
    string FlowPattern(FlowRate Ql, FlowRate Qg, Pressure P);

    /// <summary>
    /// Gets the predominant flow pattern when temperature is part
    /// of the flow-pattern basis. By default the temperature is ignored.
    /// </summary>
    string FlowPattern(FlowRate Ql, FlowRate Qg, Pressure P, Temperature T)
        => FlowPattern(Ql, Qg, P);
}
