/*
 * Immutable result of a constant-injection run: rate magnitude, signed rate, unit labels and the
 * per-time points, with Count returning how many points there are.
 */
namespace Mimebex.Engineering.PTA.TestTypes;

public readonly record struct InjectionResponseSeries(
    double InjectionRate,
    double SignedRate,
    string TimeUnit,
    string PressureUnit,
    string RateUnit,
    InjectionResponsePoint[] Points)
{
    public int Count => Points.Length;
}
