/*
 * Carries a solved compressor's, fan's or turbine's figures beside its outlet streams. From copies
 * each figure of an IsentropicMachine.Step, reading the outlet temperature off the step's outlet
 * stream.
 */
namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// How a compressor, a fan or a turbine solved, beside the outlet streams each carries.
/// </summary>
public record MachineReport : UnitReport
{
    public MachineReport(UnitResult result, double outletPressure, double isentropicOutletTemperature, double outletTemperature, double isentropicHead, double actualHead, double power, double? inletSpeedOfSound, double? outletSpeedOfSound, double? inletJouleThomson, double? outletJouleThomson) : base(result)
    {
        OutletPressure = outletPressure;
        IsentropicOutletTemperature = isentropicOutletTemperature;
        OutletTemperature = outletTemperature;
        IsentropicHead = isentropicHead;
        ActualHead = actualHead;
        Power = power;
        InletSpeedOfSound = inletSpeedOfSound;
        OutletSpeedOfSound = outletSpeedOfSound;
        InletJouleThomson = inletJouleThomson;
        OutletJouleThomson = outletJouleThomson;
    }

    public double OutletPressure { get; }

    public double IsentropicOutletTemperature { get; }

    public double OutletTemperature { get; }

    public double IsentropicHead { get; }

    public double ActualHead { get; }

    /// <summary>
    /// Molar flow times the enthalpy change across the machine. It is zero at a zero flow and
    /// negative when the machine extracts work.
    /// </summary>
    public double Power { get; }

    /// <summary>
    /// At a zero flow the inlet's speed of sound and Joule-Thomson values also fill the outlet's.
    /// </summary>
    public double? InletSpeedOfSound { get; }

    public double? OutletSpeedOfSound { get; }

    public double? InletJouleThomson { get; }

    public double? OutletJouleThomson { get; }

    /// <summary>
    /// The step has no temperature of its own, so its outlet stream supplies it.
    /// </summary>
    internal static MachineReport From(IsentropicMachine.Step step, UnitResult result) => new(result, step.OutletPressure, step.IsentropicOutletTemperature, step.Outlet.Temperature, step.IsentropicHead, step.ActualHead, step.Power, step.InletSpeedOfSound, step.OutletSpeedOfSound, step.InletJouleThomson, step.OutletJouleThomson);
}
