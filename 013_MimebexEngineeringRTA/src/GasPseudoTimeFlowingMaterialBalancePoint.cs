/*
 * One flowing-material-balance sample, as an immutable record of six doubles with value equality.
 */
namespace Mimebex.Engineering.RTA;

public readonly record struct GasPseudoTimeFlowingMaterialBalancePoint(
    double MaterialBalanceTimeDays,
    double InverseNormalizedPseudopressure,
    double NormalizedPseudopressureRate,
    double CumulativeMscf,
    double MucWeightedCumulative,
    double FlowingPseudopressure);
