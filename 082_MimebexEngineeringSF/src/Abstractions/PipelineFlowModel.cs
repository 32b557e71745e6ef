namespace Mimebex.Engineering.SF.Abstractions;

/// <summary>
/// Base interface for two-phase pipeline flow models (gas-liquid).
/// Computes pressure drop and liquid holdup across a single flowline.
/// </summary>
public interface IPipelineFlowModel
{
    /// <summary>
    /// The name of the pipeline flow model.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Calculates pressure drop and liquid holdup for a two-phase flow.
    /// </summary>
    /// <param name="length">Pipeline length in US: feet. SI: metres.</param>
    /// <param name="diameter">Internal pipeline diameter in US: inches. SI: millimetres.</param>
    /// <param name="liquidRate">Liquid flow rate in US: STB/day. SI: m³/s.</param>
    /// <param name="gasRate">Gas flow rate in US: Mscf/day. SI: m³/s.</param>
    /// <param name="inletPressure">Inlet pressure in US: psia. SI: bara.</param>
    /// <param name="temperature">Fluid temperature in US: °F. SI: K.</param>
    /// <param name="liquidDensity">Liquid density in US + SI: kg/m³.</param>
    /// <param name="gasDensity">Gas density at inlet conditions in US + SI: kg/m³.</param>
    /// <param name="liquidViscosity">Liquid dynamic viscosity in US + SI: Pa·s.</param>
    /// <param name="gasViscosity">Gas dynamic viscosity in US + SI: Pa·s.</param>
    PipelineFlowResult Calculate(
        double length, double diameter,
        double liquidRate, double gasRate,
        double inletPressure, double temperature,
        double liquidDensity, double gasDensity,
        double liquidViscosity, double gasViscosity);
}

/// <summary>
/// Result of a two-phase pipeline flow calculation.
/// </summary>
public record PipelineFlowResult
{
    /// <summary>
    /// Pressure drop across the pipeline in US: psi. SI: bar.
    /// </summary>
    public required double PressureDrop { get; init; }

    /// <summary>
    /// Outlet pressure in US: psia. SI: bara.
    /// </summary>
    public required double OutletPressure { get; init; }

    /// <summary>
    /// Liquid holdup fraction (0 to 1).
    /// </summary>
    public required double LiquidHoldup { get; init; }

    /// <summary>
    /// Flow regime name (e.g. "bubble", "slug", "annular").
    /// </summary>
    public required string FlowRegime { get; init; }

    /// <summary>
    /// Superficial liquid velocity in US: ft/s. SI: m/s.
    /// </summary>
    public double SuperficialLiquidVelocity { get; init; }

    /// <summary>
    /// Superficial gas velocity in US: ft/s. SI: m/s.
    /// </summary>
    public double SuperficialGasVelocity { get; init; }

    /// <summary>
    /// Mixture velocity in US: ft/s. SI: m/s.
    /// </summary>
    public double MixtureVelocity { get; init; }
}
