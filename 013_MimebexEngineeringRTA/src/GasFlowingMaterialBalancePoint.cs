namespace Mimebex.Engineering.RTA;

/// <summary>Coordinates for the gas flowing material-balance plot.</summary>
public readonly record struct GasFlowingMaterialBalancePoint(
    double MaterialBalanceTimeDays,
    double InverseNormalizedPz,
    double NormalizedPzRate,
    double CumulativeMscf,
    double FlowingPz);
