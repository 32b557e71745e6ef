namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>
/// One constant volume depletion data point.
/// </summary>
/// <param name="Pressure">Pressure, Pa.</param>
/// <param name="LiquidDropout">Liquid dropout fraction; <c>null</c> when not reported.</param>
/// <param name="TwoPhaseZ">Two-phase Z factor; <c>null</c> when not reported.</param>
/// <param name="CumulativeGasProduced">Cumulative gas produced; <c>null</c> when not reported.</param>
public sealed record CvdObservation(
    double Pressure,
    double? LiquidDropout = null,
    double? TwoPhaseZ = null,
    double? CumulativeGasProduced = null) : Observation;
