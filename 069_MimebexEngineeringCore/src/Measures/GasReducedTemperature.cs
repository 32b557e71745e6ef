using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents gas reduced temperature (Tr), a dimensionless quantity describing gas temperature
/// relative to gas critical temperature Tr = T / Tc.
/// </summary>
public class GasReducedTemperature : DimensionlessBase
{
    private GasReducedTemperature(double value)
        : base(value)
    {
    }

    public static GasReducedTemperature From(double value)
    {
        return new GasReducedTemperature(value);
    }

    public static GasReducedTemperature Tr(Temperature T, Temperature Tc)
    {
        Validate.That(T.DegR).IsPositive();
        Validate.That(Tc.DegR).IsPositive();

        return new GasReducedTemperature(T.DegR / Tc.DegR);
    }
}
