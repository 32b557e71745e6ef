using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// The constant-volume depletion (CVD) experiment: a fluid at its dew point is held in a cell
/// of fixed volume and depleted one pressure step at a time. At each step the gas that does not
/// fit in the cell beside the liquid is removed, and what stays is carried to the next step.
/// </summary>
/// <remarks>
/// <para>
/// The cell volume is the feed's molar volume at the dew point, taken from the largest root,
/// which is the vapor at its dew point.
/// </para>
/// <para>
/// The schedule must open at or below the dew point. Below it the fluid splits into liquid and
/// vapor, the surplus vapor leaves, and the cell volume is held.
/// </para>
/// </remarks>
public class CVD
{
    private readonly CubicEoS _eos;
    private readonly Mixture _feed;

    public CVD(CubicEoS eos, Mixture feed)
    {
        _eos = eos;
        _feed = feed;
    }

    /// <summary>
    /// Runs the experiment, finding the dew point from the temperature.
    /// </summary>
    /// <remarks>
    /// Fails when the temperature has no upper dew point: when the fluid is single-phase at every
    /// pressure, when the two-phase region is topped by a bubble point, when only the lower dew
    /// point exists, or when the dew-point solve does not converge.
    /// </remarks>
    public CvdResult Calculate(double T, double[] pressures)
    {
        EosBounds.Temperature.Validate(T, nameof(T));
        ExperimentSchedule.RequireStrictlyDescending(pressures);

        // Only a converged, finite dew point goes on. Otherwise the window check below decides
        // which exception explains the failure.
        var dewPoint = new Saturation(_eos, _feed).DewP(T);
        if (!dewPoint.Converged || !double.IsFinite(dewPoint.P))
        {
            var edge = new Saturation(_eos, _feed);
            // A two-phase window at this temperature means the solve failed rather than that there
            // is no dew point; say which failure it was.
            if (edge.TryTwoPhaseWindow(T, out _, out var upperEdge, true))
            {
                // A window topped by a bubble point belongs to an oil at this temperature.
                if (IsBubbleEdge(edge, T) is { } bubblePressure)
                {
                    // The bubble case is reported ahead of the convergence case because then there
                    // is no dew point for the solve to converge to.
                    throw new ArgumentOutOfRangeException(nameof(T), T,
                        $"No upper dew point at {T} K: the two-phase region is topped by a bubble point at {bubblePressure} Pa, " +
                        $"so there is no constant-volume depletion to run. Below its critical temperature the fluid behaves as an " +
                        $"oil here; a differential liberation is the depletion that applies.");
                }

                throw new ConvergenceException(
                    $"The dew-point solve did not converge at {T} K (branch: {dewPoint.Branch}), although the fluid is " +
                    $"two-phase up to {upperEdge} Pa there. This is a solver failure, not a temperature without a dew " +
                    $"point; pass a measured dew point to the overload that takes one.");
            }

            throw new ArgumentOutOfRangeException(nameof(T), T,
                $"No dew point found at {T} K (branch: {dewPoint.Branch}), so there is no constant-volume " +
                $"depletion to run. The fluid is single-phase at every pressure at this temperature (above the " +
                $"cricondentherm); check the temperature against the fluid's envelope.");
        }

        // A converged dew point on any other branch is the lower one, and a constant-volume
        // depletion cannot start from it.
        if (dewPoint.Branch != SaturationBranch.Upper)
        {
            // Name the upper edge of the two-phase window where it can be found.
            string upperEdge;
            try
            {
                var window = new Saturation(_eos, _feed).FindPressure(T);
                upperEdge = $" The upper edge at {T} K is a {window.Kind.ToString().ToLowerInvariant()} " +
                            $"point at {window.P} Pa.";
            }
            catch (Exception ex) when (ex is NoSaturationPressureException
                                          or InvalidOperationException
                                          or ArgumentException)
            {
                upperEdge = "";
            }

            throw new ArgumentOutOfRangeException(nameof(T), T,
                $"No upper dew point at {T} K: the only dew point is the lower one, {dewPoint.P} Pa " +
                $"({dewPoint.Branch}), so there is no constant-volume depletion to run." +
                upperEdge +
                $" Below its critical temperature the fluid behaves as an oil here; a differential " +
                $"liberation is the depletion that applies.");
        }

        return Calculate(T, dewPoint.P, pressures);
    }

    /// <summary>
    /// The bubble pressure when the upper edge of the two-phase window at this temperature is a
    /// bubble point, or <see langword="null"/> when it is not or no saturation pressure is found.
    /// </summary>
    private static double? IsBubbleEdge(Saturation saturation, double T)
    {
        try
        {
            var edge = saturation.FindPressure(T);
            return edge.Kind == SaturationKind.Bubble ? edge.P : null;
        }
        catch (NoSaturationPressureException)
        {
            return null;
        }
    }

    /// <summary>
    /// Runs the experiment at a given temperature and dew-point pressure. <paramref name="Pdew"/> sets the
    /// cell volume; the schedule must open at or below it.
    /// </summary>
    /// <exception cref="CvdStepAboveDewPointException">
    /// The first pressure of the schedule is above the dew point.
    /// </exception>
    public CvdResult Calculate(double T, double Pdew, double[] pressures)
    {
        EosBounds.Temperature.Validate(T, nameof(T));
        EosBounds.Pressure.Validate(Pdew, nameof(Pdew));

        ExperimentSchedule.RequireStrictlyDescending(pressures);

        // The factor lets a first step equal to the dew point pass despite rounding. With Pdew =
        // 30e6 Pa, steps up to 30.00000003e6 Pa are accepted.
        if (pressures[0] > Pdew * 1.000000001)
            throw new CvdStepAboveDewPointException(0, pressures[0], Pdew);

        var components = _feed.ComponentsArray;
        int Nc = components.Length;

        // The cell volume is the feed's molar volume at its dew point.
        var Vinit = _eos.MolarVolume(T, Pdew, _feed);
        // Ccell is the volume of one mole of feed. Every dropout and relative volume below is a
        // fraction of it.
        double Ccell = Vinit[^1]; // largest root = vapor at dew point = total volume

        double[] composition = _feed.GetMoleFractions(); // composition entering this step
        double nInit = 1.0;                              // moles held in the cell entering
        // Produced gas is divided by this, so it is reported in moles per mole of feed.
        double nFeed = 1.0;                              // moles of feed charged
        double cumulativeGas = 0.0;

        int count = pressures.Length;
        var pList = new List<double>(count);
        var loList = new List<double>(count);
        var rvList = new List<double>(count);
        var gpList = new List<double>(count);
        var twList = new List<double>(count);

        for (int step = 0; step < count; step++)
        {
            double P = pressures[step];

            // The carried composition is built from the phase compositions, so the
            // sum-to-one check is skipped.
            var mixture = Mixture.CreateUnchecked(components, composition);
            var eqAt = FlashCalculator.CalculateDefault(_eos, mixture, T, P, FlashOptions.TwoPhase);

            // eqAt.V is the vapor mole fraction of the flash, so these two split the moles held
            // between the phases.
            double nLiq = nInit * (1.0 - eqAt.V); // moles of liquid at this pressure
            double nVap = nInit * eqAt.V;         // moles of vapor at this pressure

            // Volume of the liquid held in the cell.
            double Vliq = nLiq * eqAt.Liquid.MolarVolume;

            double nVapKept;
            double Vhold;
            if (eqAt.IsLiquid || nVap <= 0.0)
            {
                // No vapor at this pressure: nothing is removed and the cell holds only the liquid.
                nVapKept = 0.0;
                Vhold = Vliq;
            }
            else
            {
                // The vapor kept is what fills the cell volume beside the liquid, bounded by the
                // vapor present; the rest is removed.
                var vGasAt = eqAt.Vapor.MolarVolume;

                // With Ccell = 1.0e-4, Vliq = 2.0e-5 and vGasAt = 2.0e-4, 0.4 mol is kept. The
                // clamp keeps all the vapor when there is too little to fill the cell, and none
                // when the liquid alone overfills it; in either case the relative volume departs
                // from one.
                nVapKept = (Ccell - Vliq) / vGasAt;
                nVapKept = Math.Max(0.0, Math.Min(nVapKept, nVap));

                Vhold = Vliq + nVapKept * vGasAt;
            }

            double nTotalAt = nLiq + nVapKept;

            pList.Add(P);
            // Liquid dropout is the liquid volume as a fraction of the cell.
            loList.Add(Vliq / Ccell);
            rvList.Add(Vhold / Ccell);

            // Only the vapor beyond what is kept counts as produced.
            cumulativeGas += (nVap - nVapKept);
            gpList.Add(cumulativeGas / nFeed);

            // Two-phase Z of what the cell holds: P V / (n R T), R in J/(mol K).
            twList.Add(P * Vhold / (nTotalAt * 8.314462618 * T));

            // Once nothing is left in the cell the run stops, so the result arrays can be shorter
            // than the schedule; the step reached is still recorded above.
            if (nTotalAt <= 0.0)
            {
                break;
            }

            // Carry the liquid and the kept vapor into the next step.
            var newComposition = new double[Nc];
            var zLiq = eqAt.Liquid.Mixture.GetMoleFractions();
            var zVap = eqAt.Vapor.Mixture.GetMoleFractions();
            for (int k = 0; k < Nc; k++)
                newComposition[k] = (nLiq * zLiq[k] + nVapKept * zVap[k]) / nTotalAt;

            composition = newComposition;
            nInit = nTotalAt;
        }

        return new CvdResult(
            T,
            pList.ToArray(),
            loList.ToArray(),
            rvList.ToArray(),
            gpList.ToArray(),
            twList.ToArray(),
            Ccell,
            Pdew);
    }
}

public readonly record struct CvdResult(
    double T,
    double[] Pressures,
    double[] LiquidDropout,
    double[] RelativeVolume,
    double[] CumulativeGasProduced,
    double[] TwoPhaseZ,
    double CellVolume,
    double DewPointPressure)
{
    /// <summary>
    /// Whether every relative volume is finite and within the absolute tolerance given of one,
    /// that is, whether the cell volume held at every reported pressure.
    /// </summary>
    public bool HeldCellVolume(double tolerance = 1e-6)
    {
        // An empty result counts as having held the volume.
        foreach (var v in RelativeVolume)
        {
            if (!double.IsFinite(v) || Math.Abs(v - 1.0) > tolerance)
                return false;
        }

        return true;
    }
}

/// <summary>
/// Raised when a constant-volume depletion schedule opens above the dew point.
/// </summary>
public sealed class CvdStepAboveDewPointException : ArgumentException
{
    public CvdStepAboveDewPointException(int index, double stepPa, double dewPointPa)
        : base($"A CVD schedule must start at or below the dew point. pressures[{index}] = {stepPa} Pa is above the dew " +
               $"point, {dewPointPa} Pa. Run the steps above it as a constant composition expansion.", "pressures")
    {
        Index = index;
        StepPa = stepPa;
        DewPointPa = dewPointPa;
    }

    public int Index { get; }

    public double StepPa { get; }

    public double DewPointPa { get; }
}
