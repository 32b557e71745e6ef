using System.Collections.Generic;
using System.Diagnostics;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics.RootFinding;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The shared isentropic calculation for a compressor, a fan and a turbine, and the shaft power
/// each gives up to whatever drives it.
/// </summary>
internal static class IsentropicMachine
{
    /// <summary>
    /// Keeps the isentropic flash's cache key apart from the outlet flash's on the same port -
    /// see <see cref="Step"/>.
    /// </summary>
    internal const string PsKeySuffix = "|PS";

    /// <summary>
    /// Keeps the outlet flash's cache key apart from the isentropic flash's on the same port -
    /// see <see cref="Step"/>.
    /// </summary>
    internal const string PhKeySuffix = "|PH";

    /// <summary>
    /// Works the machine for the spec it was given: a power spec is solved for the outlet
    /// pressure that gives it, any other spec fixes the outlet pressure directly.
    /// </summary>
    /// <param name="inlet">
    /// The material at the machine's inlet.
    /// </param>
    /// <param name="workPort">
    /// The energy port named when a power is refused at a zero inlet flow.
    /// </param>
    /// <param name="inletPower">
    /// The power an inlet-power spec is solved for.
    /// </param>
    internal static Step Solve(string unit, string outletPort, string workPort, MaterialStream inlet, MachineSpec spec, bool extracts, double? inletPower, UnitContext context)
    {
        // At a zero inlet flow there is nothing for a power to act on, so a power given for it
        // is refused.
        if (ZeroFlow.Is(inlet) && spec is MachineSpec.ShaftPower powered) ZeroFlow.RejectPower(unit, workPort, powered.Power);
        // An inlet-power spec is refused only for a positive power; a null or zero one passes this
        // check.
        if (ZeroFlow.Is(inlet) && inletPower is > 0) ZeroFlow.RejectPower(unit, workPort, inletPower.Value);
        return spec switch
        {
            MachineSpec.ShaftPower { Power: var power } => PressureForPower(unit, outletPort, inlet, spec.IsentropicEfficiency, power, extracts, context),
            MachineSpec.InletPower => PressureForPower(unit, outletPort, inlet, spec.IsentropicEfficiency, inletPower.Value, extracts, context),
            _ => AtPressure(unit, outletPort, inlet, PressureOf(inlet, spec), spec.IsentropicEfficiency, extracts, context),
        };
    }

    /// <summary>
    /// Works the isentropic path at a known outlet pressure and reports the shaft power the work
    /// at it amounts to.
    /// </summary>
    internal static Step AtPressure(string unit, string outletPort, MaterialStream inlet, double outletPressure, double efficiency, bool extracts, UnitContext context, bool splitFlashKeys = false)
    {
        // The negated comparison refuses a NaN outlet pressure too, and equal pressures are
        // refused, so a turbine must drop the pressure and a compressor or fan must raise it.
        if (extracts && !(outletPressure < inlet.Pressure)) throw new UnitOperationException(unit, outletPort, $"{unit} outlet pressure is {outletPressure:G6} Pa and the inlet is {inlet.Pressure:G6} Pa. The outlet pressure is {PassivePressure.Relation(outletPressure, inlet.Pressure)} the inlet.");
        if (!extracts && !(outletPressure > inlet.Pressure)) throw new UnitOperationException(unit, outletPort, $"{unit} outlet pressure is {outletPressure:G6} Pa and the inlet is {inlet.Pressure:G6} Pa. The outlet pressure is {PassivePressure.Relation(outletPressure, inlet.Pressure)} the inlet.");
        // Nothing flows, so the outlet is the inlet's material carried to the outlet pressure,
        // at the inlet's own temperature - no isentropic path to that pressure, and no work to
        // solve for, exists at a zero flow.
        if (ZeroFlow.Is(inlet))
        {
            // This path returns without any flash, so cancellation is checked here directly.
            context.Cancellation.ThrowIfCancellationRequested();
            var zeroOutlet = ZeroFlow.At(inlet, inlet.Temperature, outletPressure);
            var zeroInletSpeedOfSound = SinglePhase.SpeedOfSound(inlet.Equilibrium);
            var zeroInletJouleThomson = SinglePhase.JouleThomson(inlet.Equilibrium);
            // Heads and power are zero, the isentropic outlet temperature is the inlet's, and the
            // outlet speed of sound and Joule-Thomson value repeat the inlet's.
            return new Step(zeroOutlet, outletPressure, inlet.Temperature, 0, 0, 0, zeroInletSpeedOfSound, zeroInletSpeedOfSound, zeroInletJouleThomson, zeroInletJouleThomson);
        }

        var package = inlet.Package;
        var fractions = UnitFeeds.Fractions(inlet);
        var inletEnthalpy = inlet.Enthalpy;
        var inletEntropy = inlet.Equilibrium.Entropy;
        // Only the power solver asks for split keys, so within its trials the isentropic and
        // outlet flashes on one port never share a cache key.
        var isentropicKey = splitFlashKeys ? outletPort + PsKeySuffix : null;
        var outletKey = splitFlashKeys ? outletPort + PhKeySuffix : null;
        var isentropic = UnitFlash.Once(unit, outletPort, package, new FlashSpec.PS(outletPressure, inletEntropy), fractions, context, isentropicKey);
        var isentropicEnthalpy = isentropic.Enthalpy;
        // A turbine keeps the efficiency share of the isentropic drop, while a compressor needs
        // the isentropic rise divided by the efficiency. With an inlet enthalpy of 1000, an
        // isentropic enthalpy of 1500 and efficiency 0.8, a compressor gives 1625; with an
        // isentropic enthalpy of 600, a turbine gives 680.
        var actualEnthalpy = extracts
            ? inletEnthalpy - efficiency * (inletEnthalpy - isentropicEnthalpy)
            : inletEnthalpy + (isentropicEnthalpy - inletEnthalpy) / efficiency;
        var state = new FlashSpec.PH(outletPressure, actualEnthalpy);
        var flashed = UnitFlash.Once(unit, outletPort, package, state, fractions, context, outletKey);

        var outlet = MaterialStream.Adopt(package, flashed, UnitFeeds.Flows(inlet), actualEnthalpy, state);
        // Heads are molar enthalpy changes divided by molecular weight. Power is molar flow times
        // the actual change, so it is negative when the machine extracts.
        var molecularWeight = FeedWeight.MolecularWeight(inlet.Equilibrium, fractions);
        return new Step(
            outlet,
            outletPressure,
            isentropic.T,
            (isentropicEnthalpy - inletEnthalpy) / molecularWeight,
            (actualEnthalpy - inletEnthalpy) / molecularWeight,
            inlet.TotalMolarFlow * (actualEnthalpy - inletEnthalpy),
            SinglePhase.SpeedOfSound(inlet.Equilibrium), SinglePhase.SpeedOfSound(flashed),
            SinglePhase.JouleThomson(inlet.Equilibrium), SinglePhase.JouleThomson(flashed));
    }

    /// <summary>
    /// Finds the outlet pressure that gives the requested shaft power with the shared root
    /// finder. Each step worked along the way is kept by its pressure, so the step at the root
    /// is reused rather than worked again.
    /// </summary>
    internal static Step PressureForPower(string unit, string outletPort, MaterialStream inlet, double efficiency, double targetPower, bool extracts, UnitContext context)
    {
        // Keyed by the exact pressure, so a root that differs from every trial pressure is worked
        // once more.
        var evaluated = new Dictionary<double, Step>();
        double function(double pressure)
        {
            var step = AtPressure(unit, outletPort, inlet, pressure, efficiency, extracts, context, splitFlashKeys: true);
            evaluated[pressure] = step;
            // This is a relative residual: 90 kW against a 100 kW target gives -0.1.
            return step.Power / targetPower - 1;
        }

        double lower, upper;
        if (!extracts)
        {
            // Starts just above the inlet so the first trial is not refused as an equal pressure.
            lower = inlet.Pressure * 1.0001;
            upper = inlet.Pressure * 1.5;
            // The upper end is widened by half again until the target power is reached or the
            // pressure ratio passes 80.
            var fLower = function(lower);
            var fUpper = function(upper);
            // The ratio goes 1.5, 2.25 and so on up to 57.7 and then 86.5, so the ratio cap stops
            // the widening after ten steps, well before the 24-step limit.
            for (var step = 0; step < 24 && fUpper < 0 && upper < inlet.Pressure * 80; step++)
            {
                upper *= 1.5;
                fUpper = function(upper);
            }
            // Even the smallest step already passes the target power, so the bracket moves down
            // to lie between a still smaller step and that one.
            if (fLower > 0)
            {
                // The old smallest step becomes the upper end of the bracket.
                upper = lower;
                fUpper = fLower;
                lower = inlet.Pressure * 1.000001;
                fLower = function(lower);
            }
            EnsureBracket(unit, outletPort, targetPower, fLower, fUpper);
        }
        else
        {
            // Starts just below the inlet for the same reason. The lower end shrinks by 0.6 from
            // half the inlet until the ratio falls under 0.02, which happens at about 0.014 after
            // seven steps.
            upper = inlet.Pressure * 0.9999;
            lower = inlet.Pressure * 0.5;
            var fUpper = function(upper);
            var fLower = function(lower);
            for (var step = 0; step < 24 && fLower < 0 && lower > inlet.Pressure * 0.02; step++)
            {
                lower *= 0.6;
                fLower = function(lower);
            }
            EnsureBracket(unit, outletPort, targetPower, fLower, fUpper);
        }

        SolverResult root;
        try
        {
            root = Solver.FindRoot(function, lower, upper, new SolverOptions { Tolerance = 1e-6, MaxIterations = 80 });
        }
        catch (SolverException error)
        {
            throw new UnitOperationException(unit, outletPort, $"{unit} could not bracket the outlet pressure for the shaft power.", error);
        }

        // A run that did not converge is still accepted while its final residual is within 1e-4.
        if (!root.Converged && root.FinalError > 1e-4) throw new UnitOperationException(unit, outletPort, $"{unit} did not converge the outlet pressure (power residual {root.FinalError:G6}).");
        return evaluated.TryGetValue(root.Value, out var reported)
            ? reported
            : AtPressure(unit, outletPort, inlet, root.Value, efficiency, extracts, context, splitFlashKeys: true);
    }

    /// <summary>
    /// The shared report for a machine that carries a shaft power: the outlet stream and the
    /// work stream at the caller's own port names.
    /// </summary>
    internal static UnitResult ToResult(string outletPort, string workPort, Step step, List<Diagnostic> diagnostics) => new(
        [new PortFeed<MaterialStream>(outletPort, [step.Outlet])],
        [new PortFeed<EnergyStream>(workPort, [EnergyStream.OfMagnitude(EnergyKind.Work, step.Power)])],
        diagnostics);

    /// <summary>
    /// The shared report that carries only the outlet stream and no energy stream.
    /// </summary>
    internal static UnitResult MaterialOnly(string outletPort, Step step, List<Diagnostic> diagnostics) => new(
        [new PortFeed<MaterialStream>(outletPort, [step.Outlet])],
        [],
        diagnostics);

    /// <summary>
    /// Power specs are routed away before this, so only pressure specs reach it. An inlet of 100
    /// kPa with ratio 3 gives 300 kPa, and a 50 kPa rise gives 150 kPa.
    /// </summary>
    private static double PressureOf(MaterialStream inlet, MachineSpec spec) => spec switch
    {
        MachineSpec.OutletPressure { Pressure: var pressure } => pressure,
        MachineSpec.PressureRatio { Ratio: var ratio } => inlet.Pressure * ratio,
        MachineSpec.PressureRise { Rise: var rise } => inlet.Pressure + rise,
        _ => throw new UnreachableException($"Spec {spec.GetType().Name} has no outlet pressure."),
    };

    private static void EnsureBracket(string unit, string port, double target, double atLower, double atUpper)
    {
        // An end that hits the target exactly already counts as a bracket.
        if (atLower == 0 || atUpper == 0) return;
        // Residuals of opposite sign at the two ends bracket a root.
        var opposite = atLower * atUpper < 0;
        if (opposite) return;
        throw new UnitOperationException(unit, port, $"{unit} cannot reach shaft power {target:G6} W between the pressures it tried.");
    }

    /// <summary>
    /// The result of working the machine at one outlet pressure.
    /// </summary>
    internal readonly record struct Step(MaterialStream Outlet, double OutletPressure, double IsentropicOutletTemperature, double IsentropicHead, double ActualHead, double Power, double? InletSpeedOfSound, double? OutletSpeedOfSound, double? InletJouleThomson, double? OutletJouleThomson);
}
