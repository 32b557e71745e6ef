using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Pressure gradient as a function of flow conditions.
/// </summary>
/// <param name="Ql">Liquid volumetric flow rate.</param>
/// <param name="Qg">Gas volumetric flow rate.</param>
/// <param name="P">Local pressure.</param>
/// <returns>The pressure gradient (ΔP/L).</returns>
public delegate PressureGradient PressureGradientFunc(
    FlowRate Ql,
    FlowRate Qg,
    Pressure P);

/// <summary>
/// Pressure gradient as a function of flow conditions and local temperature.
/// </summary>
/// <param name="Ql">Liquid volumetric flow rate.</param>
/// <param name="Qg">Gas volumetric flow rate.</param>
/// <param name="P">Local pressure.</param>
/// <param name="T">Local temperature.</param>
/// <returns>The pressure gradient (ΔP/L).</returns>
public delegate PressureGradient PressureGradientAtTemperatureFunc(
    FlowRate Ql,
    FlowRate Qg,
    Pressure P,
    Temperature T);

/// <summary>
/// Interface for pressure traverse calculations along a pipe.
/// </summary>
/// <remarks>
/// Traverse calculators integrate pressure gradients along the pipe length
/// to determine outlet pressure from inlet or vice versa.
/// </remarks>
public interface IPressureTraverseCalculator
{
    /// <summary>
    /// Calculates outlet pressure from inlet pressure using the given gradient.
    /// </summary>
    Pressure OutletPressure(
        PressureGradientFunc gradientFunc,
        Length pipeLength,
        Pressure inletPressure,
        FlowRate Ql,
        FlowRate Qg);

    /// <summary>
    /// Calculates inlet pressure from outlet pressure using the given gradient.
    /// </summary>
    Pressure InletPressure(
        PressureGradientFunc gradientFunc,
        Length pipeLength,
        Pressure outletPressure,
        FlowRate Ql,
        FlowRate Qg);

    /// <summary>
    /// Calculates the outlet pressure of one discrete leg, evaluating the
    /// gradient at the mean leg temperature.
    /// </summary>
    /// <param name="gradientFunc">
    /// Two-phase gradient evaluated at the calculator's trial state and the
    /// mean leg temperature.
    /// </param>
    /// <param name="pipeLength">The leg length.</param>
    /// <param name="inletPressure">The leg inlet pressure.</param>
    /// <param name="Ql">Liquid flow rate.</param>
    /// <param name="Qg">Gas flow rate.</param>
    /// <param name="inletTemperature">The leg inlet temperature.</param>
    /// <param name="outletTemperature">The leg outlet temperature.</param>
    /// <returns>The leg's outlet pressure.</returns>
    Pressure OutletPressure(
        PressureGradientAtTemperatureFunc gradientFunc,
        Length pipeLength,
        Pressure inletPressure,
        FlowRate Ql,
        FlowRate Qg,
        Temperature inletTemperature,
        Temperature outletTemperature)
    {
        // The temperature is computed once per leg and captured by the lambda, so every gradient
        // evaluation the calculator makes inside this leg uses the same value. Temperature change
        // within a leg is not resolved.
        var T = TemperatureProfile.Mean(inletTemperature, outletTemperature);
        // This delegates to the temperature-free overload, so an implementation that overrides
        // only that overload still gets leg temperatures through the captured value.
        return OutletPressure(
            (ql, qg, p) => gradientFunc(ql, qg, p, T),
            pipeLength,
            inletPressure,
            Ql,
            Qg);
    }

    /// <summary>
    /// Calculates the inlet pressure of one discrete leg when the
    /// leg outlet pressure is known.
    /// </summary>
    Pressure InletPressure(
        PressureGradientAtTemperatureFunc gradientFunc,
        Length pipeLength,
        Pressure outletPressure,
        FlowRate Ql,
        FlowRate Qg,
        Temperature inletTemperature,
        Temperature outletTemperature)
    {
        // The mean is taken with the same argument order as in OutletPressure, so one leg gets the
        // same temperature whichever end's pressure is known.
        var T = TemperatureProfile.Mean(inletTemperature, outletTemperature);
        // The gradient is fixed at the leg mean, the same as the forward direction, which keeps
        // inlet and outlet solutions on a common temperature basis.
        return InletPressure(
            (ql, qg, p) => gradientFunc(ql, qg, p, T),
            pipeLength,
            outletPressure,
            Ql,
            Qg);
    }
}
