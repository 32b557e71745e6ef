/*
 * Unit result plus the ejector figures from Compute: the discharge pressure, the suction-to-motive
 * mass entrainment, and the three jet velocities.
 */
namespace Mimebex.Engineering.Process.UnitOps;

public sealed record EjectorReport : UnitReport
{
    public EjectorReport(
        UnitResult result,
        double dischargePressure,
        double entrainmentRatio,
        double motiveVelocity,
        double suctionVelocity,
        double mixedVelocity)
        : base(result)
    {
        DischargePressure = dischargePressure;
        EntrainmentRatio = entrainmentRatio;
        MotiveVelocity = motiveVelocity;
        SuctionVelocity = suctionVelocity;
        MixedVelocity = mixedVelocity;
    }

    public double DischargePressure { get; }
    /// <summary>
    /// This is 0 when the motive mass flow is zero.
    /// </summary>
    public double EntrainmentRatio { get; }
    public double MotiveVelocity { get; }
    public double SuctionVelocity { get; }
    public double MixedVelocity { get; }
}
