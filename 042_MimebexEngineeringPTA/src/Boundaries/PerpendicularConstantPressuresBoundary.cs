using MathFunctions = Mimebex.Engineering.PTA.MathFunctions;

namespace Mimebex.Engineering.PTA.Boundaries;

public class PerpendicularConstantPressuresBoundary : BoundaryBase
{
    private readonly double _ld1;
    private readonly double _ld2;

    public PerpendicularConstantPressuresBoundary(double rw, double l1, double l2)
    {
        L1 = l1;
        L2 = l2;
        _ld1 = ToLd(rw, l1);
        _ld2 = ToLd(rw, l2);
    }

    public override string Name => "PerpendicularConstantPressures";

    public double L1 { get; }
    public double L2 { get; }

    public override double PwDb(double td)
    {
        // The third term is the corner image, whose squared dimensionless distance is Ld1² + Ld2².
        // Reflected across both boundaries it is a producer, so it enters with the opposite sign
        // to the two injecting images.
        return 0.5 * (
            MathFunctions.ExponentialIntegral.Evaluate(-_ld1 * _ld1 / td) +
            MathFunctions.ExponentialIntegral.Evaluate(-_ld2 * _ld2 / td) -
            MathFunctions.ExponentialIntegral.Evaluate(-(_ld1 * _ld1 + _ld2 * _ld2) / td));
    }
}
