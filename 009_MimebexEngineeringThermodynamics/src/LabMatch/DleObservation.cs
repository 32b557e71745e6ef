namespace Mimebex.Engineering.Thermodynamics.LabMatch
{
    /// <summary>
    /// One differential-liberation step, keyed by the pressure at the start of that step.
    /// Only <see cref="Pressure"/> is required; each property that was not measured
    /// is matched by no residuals.
    /// </summary>
    public sealed record DleObservation(
        double Pressure,
        double? Bo = null,
        double? Rs = null,
        double? OilDensity = null,
        double? GasZFactor = null) : Observation;
}
