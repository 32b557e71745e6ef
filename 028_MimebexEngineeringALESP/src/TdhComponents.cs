/*
 * Holds each head term of a total dynamic head breakdown next to their sum, as GetComponents fills
 * it.
 */
namespace Mimebex.Engineering.AL.ESP;

public record TdhComponents
{
    public double VerticalLift { get; init; }
    public double WellheadPressureHead { get; init; }
    public double PumpIntakePressureHead { get; init; }
    public double FrictionHead { get; init; }
    public double TotalDynamicHead { get; init; }
}
