using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// Shared guards over the schedules that experiments expose.
/// </summary>
public static class ExperimentSchedule
{
    /// <summary>
    /// Pressure-depletion results are indexed by step and a lab curve is
    /// plotted against pressure, so both orders are meaningful — but a quietly
    /// sorted schedule would misattribute every bubble point. An unordered
    /// schedule is almost always a transposed copy-paste from a data sheet, so
    /// the guard refuses it rather than “helping”.
    /// </summary>
    public static void RequireStrictlyDescending(double[] pressures)
    {
        // Every entry is range-checked before any ordering check, so an out-of-range value is
        // reported as such and never as an ordering failure.
        ArgumentNullException.ThrowIfNull(pressures);
        if (pressures.Length == 0)
            throw new ArgumentException("A PVT experiment needs at least one pressure step.", nameof(pressures));

        for (int i = 0; i < pressures.Length; i++)
            EosBounds.Pressure.Validate(pressures[i], nameof(pressures));

        // Starts at 1, so a single-step schedule passes without any ordering check.
        for (int i = 1; i < pressures.Length; i++)
            if (!(pressures[i] < pressures[i - 1]))
                throw new PressureScheduleNotDescendingException(i, pressures[i - 1], pressures[i]);
    }

    /// <summary>
    /// Each stage is (T in K, P in Pa). Unlike a pressure schedule, no order between stages is
    /// required here.
    /// </summary>
    public static void RequireStages(ValueTuple<double, double>[] stages)
    {
        ArgumentNullException.ThrowIfNull(stages);
        if (stages.Length == 0)
            throw new ArgumentException("A separator test needs at least one stage.", nameof(stages));

        for (int i = 0; i < stages.Length; i++)
        {
            EosBounds.Temperature.Validate(stages[i].Item1, nameof(stages));
            EosBounds.Pressure.Validate(stages[i].Item2, nameof(stages));
        }
    }

    public static void RequireInjectedMoleFractions(double[] injectedMoleFractions)
    {
        ArgumentNullException.ThrowIfNull(injectedMoleFractions);
        if (injectedMoleFractions.Length == 0)
            throw new ArgumentException("A swelling test needs at least one injected mole fraction.", nameof(injectedMoleFractions));

        // 1.0 is pure injectant: no original oil remains, so there is no
        // saturated volume to report swelling against.
        for (int i = 0; i < injectedMoleFractions.Length; i++)
        {
            double v = injectedMoleFractions[i];
            // IsFinite is needed because NaN fails both range comparisons and would otherwise
            // pass.
            if (!double.IsFinite(v) || v < 0 || v >= 1)
                throw new InjectedMoleFractionOutOfRangeException(i, v);
        }
    }
}
