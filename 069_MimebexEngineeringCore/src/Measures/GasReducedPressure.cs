using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents gas reduced pressure (Pr), a dimensionless quantity describing gas pressure
/// relative to gas critical pressure Pr = P / Pc.
/// </summary>
public class GasReducedPressure : DimensionlessBase
{
    private GasReducedPressure(double value)
        : base(value)
    {
    }

    public static GasReducedPressure From(double value)
    {
        return new GasReducedPressure(value);
    }

    public static GasReducedPressure Pr(Pressure P, Pressure Pc)
    {
        Validate.That(P.Psi).IsPositive();
        Validate.That(Pc.Psi).IsPositive();

        return new GasReducedPressure(P.Psi / Pc.Psi);
    }
}
