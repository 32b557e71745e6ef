/*
 * Describes how a rotating machine's outlet is fixed. Each nested record pairs one duty with an
 * isentropic efficiency: an outlet pressure, a pressure ratio, a shaft power, a pressure rise, or
 * InletPower, which carries the efficiency alone. The static factories check the numbers when a
 * spec is built. A machine's constructor then calls the matching Accept method (the pump calls
 * AcceptPump), which throws when the spec kind or sign does not fit that machine. The base
 * constructor is private, so only the nested records can derive from it.
 */
using System;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Process.UnitOps
{
    public abstract record MachineSpec : IEquatable<MachineSpec>
    {
        public double IsentropicEfficiency => hx;
        private readonly double hx;

        private MachineSpec(double isentropicEfficiency)
        {
            hx = isentropicEfficiency;
        }

        /// <summary>
        /// SpecRules.PositivePressure checks the pressure and SpecRules.Efficiency checks the
        /// efficiency before the record is built, so a bad value fails when the spec is created.
        /// </summary>
        public static MachineSpec AtOutletPressure(Quantity pressure, double efficiency) =>
            new MachineSpec.OutletPressure(SpecRules.PositivePressure(pressure, nameof(pressure)),
                SpecRules.Efficiency(efficiency, nameof(efficiency)));

        public static MachineSpec AtPressureRatio(double ratio, double efficiency)
        {
            // IsFinite rejects NaN and both infinities, and the second test rejects zero and
            // negatives. Whether the ratio compresses or expands is only checked later, by
            // AcceptCompressor or AcceptExpander.
            if (!double.IsFinite(ratio) || ratio <= 0.0)
                throw new ArgumentOutOfRangeException(nameof(ratio), ratio, "A pressure ratio must be finite and positive.");

            return new MachineSpec.PressureRatio(ratio, SpecRules.Efficiency(efficiency, nameof(efficiency)));
        }

        public static MachineSpec AtShaftPower(Quantity power, double efficiency) =>
            new MachineSpec.ShaftPower(
                SpecRules.NonZeroPower(power, nameof(power)),
                SpecRules.Efficiency(efficiency, nameof(efficiency)));

        /// <summary>
        /// Carries only an efficiency, and of the three Accept methods only AcceptCompressor lets
        /// it through.
        /// </summary>
        public static MachineSpec AtInletPower(double efficiency) =>
            new MachineSpec.InletPower(SpecRules.Efficiency(efficiency, nameof(efficiency)));

        public static MachineSpec AtPressureRise(Quantity rise, double efficiency) =>
            new MachineSpec.PressureRise(SpecRules.PositivePressure(rise, nameof(rise)),
                SpecRules.Efficiency(efficiency, nameof(efficiency)));

        /// <summary>
        /// Compressor rules: a ratio goes through SpecRules.CompressionRatio and a shaft power must
        /// be above zero. An outlet pressure or InletPower passes, and PressureRise falls to the
        /// default case and is rejected.
        /// </summary>
        internal void AcceptCompressor()
        {
            switch (this)
            {
                case MachineSpec.PressureRatio ratio:
                    SpecRules.CompressionRatio(ratio.Ratio, "spec");
                    return;

                // The guarded ShaftPower case must stay ahead of the unguarded one below, which
                // catches the zero, negative and NaN powers that fail this guard.
                case MachineSpec.ShaftPower power when power.Power > 0.0:
                case MachineSpec.OutletPressure:
                case MachineSpec.InletPower:
                    return;

                case MachineSpec.ShaftPower power:
                    throw new ArgumentOutOfRangeException("spec",
                        power.Power, "A compressor shaft power must be positive, [W].");

                default:
                    // GetType() gives the runtime nested type, so the message names the rejected
                    // kind, such as PressureRise.
                    throw new ArgumentException("A compressor does not take a " + GetType().Name + " spec.", "spec");
            }
        }

        /// <summary>
        /// Expander rules mirror the compressor with the sign reversed: a ratio goes through
        /// SpecRules.ExpansionRatio and shaft power must be below zero. InletPower and PressureRise
        /// are rejected.
        /// </summary>
        internal void AcceptExpander()
        {
            switch (this)
            {
                case MachineSpec.PressureRatio ratio:
                    SpecRules.ExpansionRatio(ratio.Ratio, "spec");
                    return;

                case MachineSpec.OutletPressure:
                // A zero or NaN power fails this guard and reaches the throwing case below.
                case MachineSpec.ShaftPower power when power.Power < 0.0:
                    return;

                case MachineSpec.ShaftPower power:
                    throw new ArgumentOutOfRangeException("spec",
                        power.Power, "An expander shaft power must be negative, [W].");

                default:
                    throw new ArgumentException("An expander does not take a " + GetType().Name + " spec.", "spec");
            }
        }

        /// <summary>
        /// A pump accepts only an outlet pressure or a pressure rise, so ratio, shaft-power and
        /// InletPower specs fail here when the Pump is constructed.
        /// </summary>
        internal void AcceptPump()
        {
            switch (this)
            {
                case MachineSpec.OutletPressure:
                case MachineSpec.PressureRise:
                    return;

                default:
                    throw new ArgumentException("A pump does not take a " + GetType().Name + " spec.", "spec");
            }
        }

        public sealed record OutletPressure : MachineSpec
        {
            public double Pressure => qr;

            private readonly double qr;

            internal OutletPressure(double pressure, double isentropicEfficiency) : base(isentropicEfficiency)
            {
                qr = pressure;
            }
        }

        public sealed record PressureRatio : MachineSpec
        {
            public double Ratio => qs;

            private readonly double qs;

            internal PressureRatio(double ratio, double isentropicEfficiency) : base(isentropicEfficiency)
            {
                qs = ratio;
            }
        }

        public sealed record ShaftPower : MachineSpec
        {
            public double Power => qt;

            private readonly double qt;

            internal ShaftPower(double power, double isentropicEfficiency) : base(isentropicEfficiency)
            {
                qt = power;
            }
        }

        public sealed record InletPower : MachineSpec
        {
            internal InletPower(double isentropicEfficiency) : base(isentropicEfficiency)
            {
            }
        }

        public sealed record PressureRise : MachineSpec
        {
            public double Rise => qu;

            private readonly double qu;

            internal PressureRise(double rise, double isentropicEfficiency) : base(isentropicEfficiency)
            {
                qu = rise;
            }
        }
    }
}
