/*
 * Pump and system curve intersection as FindOperatingPoint returns it.
 */
namespace Mimebex.Engineering.AL.ESP;

public record OperatingPoint
{
    public double FlowRate { get; init; }
    public double Head { get; init; }
    public int NumberOfStages { get; init; }
}
