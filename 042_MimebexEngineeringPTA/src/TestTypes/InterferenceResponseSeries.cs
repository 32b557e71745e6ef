/*
 * Immutable interference result: observation and wellbore radii, their ratio rD, unit labels and
 * the per-time points, with Count returning how many points there are.
 */
namespace Mimebex.Engineering.PTA.TestTypes;

public readonly record struct InterferenceResponseSeries(
    double ObservationRadiusFt,
    double WellboreRadiusFt,
    double DimensionlessRadius,
    string TimeUnit,
    string PressureUnit,
    string RateUnit,
    InterferenceResponsePoint[] Points)
{
    public int Count => Points.Length;
}
