/*
 * Result of an entrainment search: its status, mass ratio, and discharge pressure.
 */
namespace Mimebex.Engineering.Process.UnitOps;

public sealed record EjectorDesign(
    EjectorDesignStatus Status,
    double EntrainmentRatio,
    double DischargePressure);
