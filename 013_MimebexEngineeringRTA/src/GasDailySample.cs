using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// One daily gas rate observation with its corresponding flowing pseudopressure.
/// </summary>
/// <param name="Time">Elapsed time from well start; times strictly increase across the series.</param>
/// <param name="GasRate">Gas production rate.</param>
/// <param name="FlowingPseudopressure">Real-gas pseudopressure m(p<sub>wf</sub>) at the sample, computed by the caller.</param>
public readonly record struct GasDailySample(
    PseudoTime Time,
    FlowRate GasRate,
    PseudoPressure FlowingPseudopressure);
