using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// One daily gas observation for linear and radial variable-pressure superposition-time plots.
/// </summary>
/// <param name="TimeDays">Elapsed days from well start; times strictly increase across the series.</param>
/// <param name="GasRate">Gas production rate at this observation.</param>
/// <param name="FlowingPressure">Flowing bottomhole pressure p<sub>wf</sub>.</param>
public readonly record struct GasPvtDailySample(
    double TimeDays,
    FlowRate GasRate,
    Pressure FlowingPressure);
