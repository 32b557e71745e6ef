using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.RTA;

/// <summary>One daily gas result with its material-balance properties.</summary>
public readonly record struct GasMucDailySample(
    double TimeDays,
    FlowRate GasRate,
    PseudoPressure FlowingPseudopressure,
    Viscosity Viscosity,
    Compressibility TotalCompressibility);
