/*
 * Raises the pressure of one material inlet to the outlet set by an OutletPressure or PressureRise
 * spec, the only kinds AcceptPump allows at construction. IsentropicMachine.Solve does the
 * thermodynamic step and builds the outlet and work results. The pump then adds incompressible
 * power and head estimates from the inlet molar volume and returns them with the step in a
 * PumpReport. An inlet that is not a single-phase liquid only adds a warning.
 */
using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Process.UnitOps
{
    public sealed class Pump : IUnitOperation
    {
        /// <summary>
        /// Converts a pressure rise per unit mass into a head length.
        /// </summary>
        public const double StandardGravity = 9.80665;
        public const string InletPort = "in";
        public const string OutletPort = "out";
        public const string WorkPort = "work";

        public Pump(string name, MachineSpec spec)
        {
            Name = SpecRules.UnitName(name);
            ArgumentNullException.ThrowIfNull(spec, nameof(spec));
            spec.AcceptPump();
            Spec = spec;
            Inlets = [new Port(InletPort, PortKind.Material, PortCount.Exactly(1))];
            Outlets =
            [
                new Port(OutletPort, PortKind.Material, PortCount.Exactly(1)),
                new Port(WorkPort, PortKind.Energy, PortCount.Exactly(1)),
            ];
        }

        public string Name { get; }

        public IReadOnlyList<Port> Inlets { get; }

        public IReadOnlyList<Port> Outlets { get; }

        public MachineSpec Spec { get; }

        /// <summary>
        /// The interface call goes through the typed overload, so both calls produce the same
        /// report.
        /// </summary>
        UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);

        public PumpReport Run(UnitInputs inlets, UnitContext context) =>
            UnitFailures.Call(Name, OutletPort, () => RunCore(inlets, context));

        public PumpReport Run(MaterialStream inlet, UnitContext? context = null)
        {
            ArgumentNullException.ThrowIfNull(inlet, nameof(inlet));
            return Run(UnitInputs.Single(InletPort, inlet), context ?? new UnitContext());
        }

        private PumpReport RunCore(UnitInputs inlets, UnitContext context)
        {
            MaterialStream inlet = UnitFeeds.Single(Name, Inlets, inlets, context, InletPort);
            IsentropicMachine.Step step = IsentropicMachine.Solve(Name, OutletPort, WorkPort, inlet, Spec,
                false, null, context);

            // The rise is taken from the solved outlet pressure, so both spec kinds reduce to the
            // same figure here.
            double rise = step.OutletPressure - inlet.Pressure;
            double specificVolume = inlet.Equilibrium.MolarVolume;
            // Incompressible power is flow times inlet molar volume times rise, divided by
            // efficiency, with the volume held at its inlet value. Example: 10 × 1.8e-5 × 1.0e6 /
            // 0.75 = 240.
            double power = inlet.TotalMolarFlow * specificVolume * rise / Spec.IsentropicEfficiency;
            double molecularWeight = FeedWeight.MolecularWeight(inlet.Equilibrium, UnitFeeds.Fractions(inlet));
            // Molar volume divided by molecular weight gives volume per unit mass, and head is
            // that times the rise over efficiency times g. Example: 1.8e-5 / 0.018 = 1.0e-3; ×
            // 1.0e6 = 1000; / (0.75 × 9.80665) ≈ 136.
            double head = inlet.Equilibrium.MolarVolume / molecularWeight * rise /
                (Spec.IsentropicEfficiency * StandardGravity);

            List<Diagnostic> diagnostics = [];
            // A two-phase or vapour inlet is not rejected: the run goes on, and the warning is
            // returned with the result.
            if (!SinglePhase.IsLiquid(inlet.Equilibrium))
                diagnostics.Add(new Diagnostic(DiagnosticSeverity.Warning, Name + " inlet is not a single-phase liquid."));

            UnitResult result = IsentropicMachine.ToResult(OutletPort, WorkPort, step, diagnostics);
            return PumpReport.From(step, result, power, head);
        }
    }

    /// <summary>
    /// Extends the machine report with the two incompressible estimates, which Pump computes
    /// outside the shared isentropic step.
    /// </summary>
    public sealed record PumpReport : MachineReport
    {
        public double IncompressiblePower => ia;

        public double IncompressibleHead => ib;

        private readonly double ia;
        private readonly double ib;

        public PumpReport(UnitResult result, double outletPressure, double isentropicOutletTemperature,
            double outletTemperature, double isentropicHead, double actualHead, double power,
            double? inletSpeedOfSound, double? outletSpeedOfSound, double? inletJouleThomson, double? outletJouleThomson,
            double incompressiblePower, double incompressibleHead) :
            base(result, outletPressure, isentropicOutletTemperature, outletTemperature, isentropicHead, actualHead,
                power, inletSpeedOfSound, outletSpeedOfSound, inletJouleThomson, outletJouleThomson)
        {
            ia = incompressiblePower;
            ib = incompressibleHead;
        }

        /// <summary>
        /// Copies every step value into the report, so the report and the UnitResult describe the
        /// same outlet.
        /// </summary>
        internal static PumpReport From(IsentropicMachine.Step step, UnitResult result, double incompressiblePower,
            double incompressibleHead) =>
            new(result, step.OutletPressure, step.IsentropicOutletTemperature, step.Outlet.Temperature,
                step.IsentropicHead, step.ActualHead, step.Power, step.InletSpeedOfSound, step.OutletSpeedOfSound,
                step.InletJouleThomson, step.OutletJouleThomson, incompressiblePower, incompressibleHead);
    }
}
