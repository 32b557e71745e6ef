/*
 * Records where a pressure schedule stops strictly falling, keeping the index and both pressures.
 * ExperimentSchedule.RequireStrictlyDescending throws it at the first such pair, so equal
 * neighbours also fail.
 */
namespace Mimebex.Engineering.Thermodynamics.Experiments;

public sealed class PressureScheduleNotDescendingException : ArgumentException
{
    public int Index { get; }
    public double PreviousPa { get; }
    public double CurrentPa { get; }

    /// <summary>
    /// The thrower starts at index 1, so pressures[index - 1] names a real element.
    /// </summary>
    public PressureScheduleNotDescendingException(int index, double previousPa, double currentPa)
        : base($"Pressure schedule must be strictly descending (lab protocol). " +
               $"pressures[{index}] = {currentPa} Pa is not below pressures[{index - 1}] = {previousPa} Pa. " +
               $"Sort the array yourself if the order was accidental — the experiment will not.",
               "pressures")
    {
        Index = index;
        PreviousPa = previousPa;
        CurrentPa = currentPa;
    }
}
