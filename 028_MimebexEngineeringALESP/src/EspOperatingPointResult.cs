/*
 * Immutable record bundling one solved pump operating point with its heads, intake pressure,
 * efficiency position, a text range label (empty unless set), stage count and frequency.
 */
namespace Mimebex.Engineering.AL.ESP;

public sealed record EspOperatingPointResult
{
    public double FlowRate { get; init; }
    public double TotalDynamicHead { get; init; }
    public double HeadPerStage { get; init; }
    public double PumpIntakePressure { get; init; }
    public double Efficiency { get; init; }
    public double PercentOfBestEfficiencyPoint { get; init; }
    public string RangeStatus { get; init; } = string.Empty;
    public int NumberOfStages { get; init; }
    public double Frequency { get; init; }
}
