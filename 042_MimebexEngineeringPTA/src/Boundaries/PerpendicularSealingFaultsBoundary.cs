/*
 * Image-well model of two perpendicular sealing faults. It keeps both distances and their
 * dimensionless forms from ToLd and passes the dimensionless ones to the outer-boundary image sum.
 */
using MathFunctions = Mimebex.Engineering.PTA.MathFunctions;

namespace Mimebex.Engineering.PTA.Boundaries;

/// <summary>
/// Two perpendicular sealing faults at distances <c>L1</c> and <c>L2</c> from the well.
/// </summary>
public class PerpendicularSealingFaultsBoundary : BoundaryBase
{
    private readonly double _ld1;
    private readonly double _ld2;

    public PerpendicularSealingFaultsBoundary(double rw, double l1, double l2)
    {
        L1 = l1;
        L2 = l2;
        _ld1 = ToLd(rw, l1);
        _ld2 = ToLd(rw, l2);
    }

    public override string Name => "PerpendicularSealingFaults";

    public double L1 { get; }
    public double L2 { get; }

    /// <summary>
    /// Adds the images across each fault and the corner image, all producing.
    /// </summary>
    public override double PwDb(double td)
        => MathFunctions.OuterBoundaries.PwDbPerpendicularSealingFaults(td, _ld1, _ld2);
}
