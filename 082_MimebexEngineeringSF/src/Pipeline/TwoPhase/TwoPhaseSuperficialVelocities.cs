using System;

namespace Mimebex.Engineering.SF.Pipeline.TwoPhase;

internal static class TwoPhaseSuperficialVelocities
{
    // US standard atmosphere, the air reference behind the gas specific gravity.
    private const double StandardAirDensity = 0.0764;
    private const double CubicFeetPerBarrel = 5.614;

    /// <summary>Returns the liquid and gas velocities in consistent field units, ft/s.</summary>
    public static (double VslFtPerSec, double VsgFtPerSec) Of(
        double gasRate, double gasSpecificGravity, double liquidRate, double pipeDiameter, double gasDensity)
    {
        double diameter = pipeDiameter / 12.0;
        double area = (Math.PI / 4.0) * diameter * diameter;
        // The ratio of standard to in-situ gas density turns scf into actual ft³. SG 0.65 at 5
        // lbm/ft³ gives about 0.00993.
        double gasStandardDensity = StandardAirDensity * gasSpecificGravity / gasDensity;

        // 1000 bbl/d in a 4 in pipe gives about 0.745 ft/s.
        double vsl = (liquidRate * CubicFeetPerBarrel / 86400.0) / area;
        double vsg = (gasRate * 1e6 * gasStandardDensity / 86400.0) / area;
        return (vsl, vsg);
    }
}
