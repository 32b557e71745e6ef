/*
 * Immutable sample of an interference run: time in hours, pressure drop, and the rate in effect at
 * that time.
 */
namespace Mimebex.Engineering.PTA.TestTypes;

public readonly record struct InterferenceResponsePoint(
    double TimeHours,
    double DeltaP,
    double CurrentRate);
