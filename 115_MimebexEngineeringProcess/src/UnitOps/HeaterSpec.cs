using Mimebex.UnitsOfMeasure;
namespace Mimebex.Engineering.Process.UnitOps;
/// <summary>How a heater is run: an outlet temperature, a temperature change, a fixed duty, or a duty
/// carried on an inlet, each with a pressure drop in Pa.</summary>
public abstract record HeaterSpec {
	/// <summary>
	/// The constructor is private, so only the four nested records can derive. The switches in
	/// HeaterRun send anything that is not one of the first three to the inlet-duty path.
	/// </summary>
	private HeaterSpec(double pressureDrop) {
		// Every factory passes the drop through NonNegativeDrop. The resulting outlet pressure is
		// checked when the heater runs.
		PressureDrop = pressureDrop;
	}

	/// <summary>Pressure drop across the heater, in Pa.</summary>
	public double PressureDrop { get; }

	/// <summary>Run to a fixed outlet temperature with no pressure drop.</summary>
	public static HeaterSpec AtOutletTemperature(Quantity temperature) =>
		AtOutletTemperature(temperature, Quantity.Pascal(0.0));

	/// <summary>Run to a fixed outlet temperature with the given pressure drop.</summary>
	public static HeaterSpec AtOutletTemperature(Quantity temperature, Quantity pressureDrop) =>
		new OutletTemperature(SpecRules.PositiveTemperature(temperature, "temperature"),
			SpecRules.NonNegativeDrop(pressureDrop, "pressureDrop"));

	/// <summary>Run to a fixed temperature change with no pressure drop.</summary>
	public static HeaterSpec AtTemperatureChange(Quantity delta) =>
		AtTemperatureChange(delta, Quantity.Pascal(0.0));

	/// <summary>Run to a fixed temperature change with the given pressure drop.</summary>
	public static HeaterSpec AtTemperatureChange(Quantity delta, Quantity pressureDrop) =>
		new TemperatureChange(Si.DeltaKelvin(delta), SpecRules.NonNegativeDrop(pressureDrop, "pressureDrop"));

	/// <summary>Run at a fixed duty with no pressure drop.</summary>
	public static HeaterSpec AtDuty(Quantity duty) =>
		AtDuty(duty, Quantity.Pascal(0.0));

	/// <summary>Run at a fixed duty with the given pressure drop.</summary>
	public static HeaterSpec AtDuty(Quantity duty, Quantity pressureDrop) =>
		new Duty(Si.Watt(duty), SpecRules.NonNegativeDrop(pressureDrop, "pressureDrop"));

	/// <summary>Run at the duty carried on the <c>"duty"</c> inlet with no pressure drop.</summary>
	public static HeaterSpec AtInletDuty() =>
		AtInletDuty(Quantity.Pascal(0.0));

	/// <summary>Run at the duty carried on the <c>"duty"</c> inlet with the given pressure drop.</summary>
	public static HeaterSpec AtInletDuty(Quantity pressureDrop) =>
		new InletDuty(SpecRules.NonNegativeDrop(pressureDrop, "pressureDrop"));

	/// <summary>A fixed outlet temperature, in K.</summary>
	public sealed record OutletTemperature : HeaterSpec {
		/// <summary>
		/// The constructors are internal, so instances come only from the factories, which check
		/// their arguments on the way in.
		/// </summary>
		internal OutletTemperature(double temperature, double pressureDrop) : base(pressureDrop) {
			Temperature = temperature;
		}

		public double Temperature { get; }
	}

	/// <summary>A fixed temperature change, in K.</summary>
	public sealed record TemperatureChange : HeaterSpec {
		internal TemperatureChange(double delta, double pressureDrop) : base(pressureDrop) {
			Delta = delta;
		}

		/// <summary>
		/// Delta may be negative, which cools the stream. The resulting outlet temperature is
		/// checked when the heater runs.
		/// </summary>
		public double Delta { get; }
	}

	/// <summary>A fixed heat duty, in W.</summary>
	public sealed record Duty : HeaterSpec {
		internal Duty(double power, double pressureDrop) : base(pressureDrop) {
			Power = power;
		}

		/// <summary>
		/// Power may take either sign. A negative value takes heat out of the stream.
		/// </summary>
		public double Power { get; }
	}

	/// <summary>A duty carried on the heater's <c>"duty"</c> inlet.</summary>
	public sealed record InletDuty : HeaterSpec {
		/// <summary>
		/// Only the drop is held here. The power is read at run time from the "duty" inlet, and it
		/// must be heat.
		/// </summary>
		internal InletDuty(double pressureDrop) : base(pressureDrop) {
		}
	}
}
