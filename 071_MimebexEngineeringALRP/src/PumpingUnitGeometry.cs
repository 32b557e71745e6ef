/*
 * Selects which motion term Load applies to upstroke and downstroke.
 */
namespace Mimebex.Engineering.AL.RP;

public enum PumpingUnitGeometry
{
    Conventional = 0,
    AirBalanced = 1,
}
