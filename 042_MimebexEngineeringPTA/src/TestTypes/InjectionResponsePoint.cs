namespace Mimebex.Engineering.PTA.TestTypes;

/// <summary>
/// DeltaP is the model drop at the signed (negative) rate, so it is negative for an injection.
/// InjectionRate is the magnitude and SignedRate its negation.
/// </summary>
public readonly record struct InjectionResponsePoint(
    double TimeHours,
    double DeltaP,
    double InjectionRate,
    double SignedRate);
