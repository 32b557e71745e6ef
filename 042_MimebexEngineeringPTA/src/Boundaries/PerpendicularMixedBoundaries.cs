using MathFunctions = Mimebex.Engineering.PTA.MathFunctions;

namespace Mimebex.Engineering.PTA.Boundaries;

/// <summary>
/// A sealing fault at <c>L1</c> perpendicular to a constant-pressure boundary at <c>L2</c>.
/// </summary>
public class PerpendicularMixedBoundaries : BoundaryBase
{
    private readonly double _ld1;
    private readonly double _ld2;

    public PerpendicularMixedBoundaries(double rw, double l1, double l2)
    {
        L1 = l1;
        L2 = l2;
        _ld1 = ToLd(rw, l1);
        _ld2 = ToLd(rw, l2);
    }

    public override string Name => "PerpendicularMixed";

    /// <summary>Distance to the sealing fault.</summary>
    public double L1 { get; }

    /// <summary>Distance to the constant-pressure boundary.</summary>
    public double L2 { get; }

    public override double PwDb(double td)
        => MathFunctions.OuterBoundaries.PwDbPerpendicularMixedBoundaries(td, _ld1, _ld2);
}
