using MathFunctions = Mimebex.Engineering.PTA.MathFunctions;

namespace Mimebex.Engineering.PTA.Boundaries;

/// <summary>
/// Linear constant-pressure boundary: pressure is held at the initial reservoir value
/// along a real boundary line at distance <c>L</c>.
/// </summary>
public class LinearConstantPressureBoundary : BoundaryBase
{
    private readonly double _ld;

    public LinearConstantPressureBoundary(double rw, double l)
    {
        L = l;
        // The dimensionless distance is computed once here; PwDb reuses it for every td.
        _ld = ToLd(rw, l);
    }

    public override string Name => "LinearConstantPressure";

    /// <summary>
    /// Distance from the well to the boundary.
    /// </summary>
    public double L { get; }

    public override double PwDb(double td)
    {
        // Ei of a negative argument is negative, so this boundary term lowers the wellbore
        // pressure drop, the opposite sign to a sealing fault.
        return 0.5 * MathFunctions.ExponentialIntegral.Evaluate(-_ld * _ld / td);
    }
}
