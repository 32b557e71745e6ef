/*
 * Mixes one or more material inlets into a single outlet at constant total enthalpy. When every
 * feed carries zero flow, a zero-flow outlet is returned without a flash. Otherwise InletMix
 * combines the flows and enthalpy, and the outlet pressure comes from MixerSpec or defaults to the
 * lowest inlet pressure. A pressure-enthalpy flash then sets the outlet phases. An outlet pressure
 * more than PassivePressure.RiseTolerance above the inlet reference is rejected.
 */
using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Process.UnitOps
{
    public sealed class Mixer : IUnitOperation
    {
        public const string InletPort = "in";
        public const string OutletPort = "out";

        public Mixer(string name, MixerSpec spec)
        {
            Name = SpecRules.UnitName(name);
            ArgumentNullException.ThrowIfNull(spec, nameof(spec));
            Spec = spec;
            Inlets = [new Port(InletPort, PortKind.Material, PortCount.AtLeast(1))];
            Outlets = [new Port(OutletPort, PortKind.Material, PortCount.Exactly(1))];
        }

        public string Name { get; }

        public IReadOnlyList<Port> Inlets { get; }

        public IReadOnlyList<Port> Outlets { get; }

        public MixerSpec Spec { get; }

        public UnitResult Run(UnitInputs inlets, UnitContext context) =>
            UnitFailures.Call(Name, OutletPort, () => RunCore(inlets, context));

        /// <summary>
        /// Wraps one stream as the only feed on the inlet port, and creates a fresh UnitContext
        /// when none is given.
        /// </summary>
        public UnitResult Run(MaterialStream inlet, UnitContext? context = null)
        {
            ArgumentNullException.ThrowIfNull(inlet, nameof(inlet));
            return Run(UnitInputs.Single(InletPort, inlet), context ?? new UnitContext());
        }

        private UnitResult RunCore(UnitInputs inlets, UnitContext context)
        {
            UnitFeeds.Require(Name, Inlets, inlets, context);
            IReadOnlyList<MaterialStream> feeds = UnitFeeds.Material(inlets, InletPort);
            // AllEmpty yields a stream only when there is no flow to mix. Its temperature and
            // pressure then supply the outlet temperature and default pressure, since there is
            // nothing to flash.
            MaterialStream? zeroFlow = InletMix.AllEmpty(Name, InletPort, feeds);
            if (zeroFlow is not null)
            {
                double zeroPressure = Spec.OutletPressure ?? zeroFlow.Pressure;
                PassivePressure.RejectRise(Name, OutletPort, zeroPressure, zeroFlow.Pressure, true);
                MaterialStream zero = ZeroFlow.At(zeroFlow, zeroFlow.Temperature, zeroPressure);
                return new UnitResult([new PortFeed<MaterialStream>(OutletPort, [zero])], []);
            }

            InletMix blend = InletMix.Of(Name, InletPort, feeds);
            // Example: inlets at 2.0e5 and 1.5e5 Pa with no spec give an outlet at 1.5e5 Pa. A
            // spec of 1.5e5 + 2 Pa exceeds the 1 Pa tolerance and throws.
            double pressure = Spec.OutletPressure ?? blend.MinimumPressure;
            PassivePressure.RejectRise(Name, OutletPort, pressure, blend.MinimumPressure, true);
            // Flashing at the blended total enthalpy and the chosen pressure keeps the mix
            // adiabatic. Adopt pairs the flash result with the same flows and enthalpy, so the
            // outlet keeps the mixed totals.
            FlashSpec.PH target = new(pressure, blend.Enthalpy);
            PhaseEquilibrium equilibrium = UnitFlash.Once(Name, OutletPort, blend.Package, target, blend.Fractions, context);
            MaterialStream outlet = MaterialStream.Adopt(blend.Package, equilibrium, blend.Flows, blend.Enthalpy, target);
            return new UnitResult([new PortFeed<MaterialStream>(OutletPort, [outlet])], []);
        }
    }

    public sealed record MixerSpec : IEquatable<MixerSpec>
    {
        /// <summary>
        /// Null means the outlet takes the lowest inlet pressure; a value is a fixed outlet
        /// pressure already checked to be positive.
        /// </summary>
        public double? OutletPressure => hy;

        private readonly double? hy;

        public static MixerSpec AtMinimumInletPressure() => new(default(double?));

        public static MixerSpec AtOutletPressure(Quantity pressure) =>
            new(SpecRules.PositivePressure(pressure, nameof(pressure)));

        private MixerSpec(double? outletPressure)
        {
            hy = outletPressure;
        }
    }
}
