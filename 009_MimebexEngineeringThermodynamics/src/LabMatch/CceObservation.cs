namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>
/// One constant composition expansion data point.
/// </summary>
/// <param name="Pressure">Pressure, Pa.</param>
/// <param name="RelativeVolume">Volume relative to the saturation volume; <c>null</c> when not reported.</param>
/// <param name="LiquidVolumeFraction">Liquid volume fraction (0-1); <c>null</c> when not reported.</param>
public sealed record CceObservation(
    double Pressure,
    double? RelativeVolume = null,
    double? LiquidVolumeFraction = null) : Observation;
