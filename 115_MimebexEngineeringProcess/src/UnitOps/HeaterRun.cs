using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
namespace Mimebex.Engineering.Process.UnitOps;
/// <summary>
/// Heater running: raise one stream's state to an outlet temperature, a temperature rise, or a heat duty,
/// compute the duty, and flash the outlet at constant pressure. No shaft power crosses the boundary, so
/// every validated stream is heat and a negative duty is honest cooling.
/// </summary>
internal static class HeaterRun {
	/// <summary>Run the heater at the spec's mode: an outlet temperature, a temperature change, a duty, or a
	/// duty placed at the inlet.</summary>
	internal static HeaterReport Evaluate(string name, HeaterSpec spec, IReadOnlyList<Port> inlets,
		UnitInputs inputs, UnitContext context) {
		var inlet = UnitFeeds.Single(name, inlets, inputs, context, Heater.InletPort);
		// Pressure drop is subtracted from the inlet: 101325 − 5000 gives 96325 Pa. The negated
		// test also rejects NaN, which a plain "<= 0" test would let through.
		double outletPressure = inlet.Pressure - spec.PressureDrop;
		if (!(outletPressure > 0))
			throw new UnitOperationException(name, "out",
				$"{name} outlet pressure is {outletPressure:G6} Pa. A heater pressure must be positive.");
		// A no-flow stream has no state to change; the state stands and no duty is placed.
		if (ZeroFlow.Is(inlet))
			return AtZeroFlow(name, spec, inlet, outletPressure, inputs, context);

		// Every switch arm below assigns all four, so the outlet built after the switch always has
		// a full state.
		double duty;
		PhaseEquilibrium equilibrium;
		double enthalpy;
		FlashSpec flashSpec;
		switch (spec) {

			// Fixed outlet temperature: the state falls out, the duty is the enthalpy term.
			case HeaterSpec.OutletTemperature at:
				(equilibrium, enthalpy, duty) = AtTemperature(name, inlet, at.Temperature, outletPressure,
					context);
				flashSpec = new FlashSpec.TP(at.Temperature, outletPressure);
				break;

			// Fixed temperature rise: derive the outlet temperature, then the same state.
			case HeaterSpec.TemperatureChange change:
				double temperature = inlet.Temperature + change.Delta;
				// A negative rise is allowed, so a large enough cooling step could take the outlet
				// to zero kelvin or below. It is rejected here, before any flash.
				if (!(temperature > 0))
					throw new UnitOperationException(name, "out",
						$"{name} outlet temperature is {temperature:G6} K. A heater temperature must be positive.");
				(equilibrium, enthalpy, duty) = AtTemperature(name, inlet, temperature, outletPressure,
					context);
				flashSpec = new FlashSpec.TP(temperature, outletPressure);
				break;

			// Fixed duty: the outlet enthalpy is the inlet plus the duty spread over the flow, then P-H.
			case HeaterSpec.Duty given:
				duty = given.Power;
				// Duty is spread over the molar flow: 1000 W on 2 mol/s raises enthalpy by 500
				// J/mol. The zero-flow return above keeps this division away from a zero flow.
				enthalpy = inlet.Enthalpy + duty / inlet.TotalMolarFlow;
				flashSpec = new FlashSpec.PH(outletPressure, enthalpy);
				equilibrium = UnitFlash.Once(name, "out", inlet.Package, flashSpec,
					UnitFeeds.Fractions(inlet), context);
				break;

			// Duty carried on an inlet: read it from the inputs, then the same P-H flash.
			default:
				duty = ReadDuty(name, inputs);
				enthalpy = inlet.Enthalpy + duty / inlet.TotalMolarFlow;
				flashSpec = new FlashSpec.PH(outletPressure, enthalpy);
				equilibrium = UnitFlash.Once(name, "out", inlet.Package, flashSpec,
					UnitFeeds.Fractions(inlet), context);
				break;
		}

		var outlet = MaterialStream.Adopt(inlet.Package, equilibrium, UnitFeeds.Flows(inlet), enthalpy,
			flashSpec);
		// A duty read off the inlet already arrives as a stream, so only the other modes report
		// their duty on a "duty" port.
		var energyFeeds = spec is HeaterSpec.InletDuty
			? (IReadOnlyList<PortFeed<EnergyStream>>)[]
			: new[] { new PortFeed<EnergyStream>("duty", new[] { EnergyStream.OfMagnitude(EnergyKind.Heat, duty) }) };
		return new HeaterReport(
			new UnitResult(new[] { new PortFeed<MaterialStream>("out", new[] { outlet }) }, energyFeeds),
			duty, outlet.Temperature);
	}

	/// <summary>A no-flow stream: the state stands, no duty is placed.</summary>
	private static HeaterReport AtZeroFlow(string name, HeaterSpec spec, MaterialStream inlet,
		double outletPressure, UnitInputs inputs, UnitContext context) {
		context.Cancellation.ThrowIfCancellationRequested();

		// Resolve the outlet temperature. A fixed temperature is carried as is; a temperature change is
		// taken from the inlet, and a duty leaves the inlet temperature standing.
		double temperature;
		switch (spec) {
			case HeaterSpec.OutletTemperature at:
				temperature = at.Temperature;
				break;

			case HeaterSpec.TemperatureChange change:
				temperature = inlet.Temperature + change.Delta;
				if (!(temperature > 0))
					throw new UnitOperationException(name, "out",
						$"{name} outlet temperature is {temperature:G6} K. A heater temperature must be positive.");
				break;

			default:

				// A duty brings its own energy: a fixed duty is given and a duty carried on an inlet is
				// read from the inputs. Either way it is checked, and the state stands.
				double duty = spec is HeaterSpec.Duty given
					? given.Power
					: ReadDuty(name, inputs);
				// A bad inlet duty is blamed on the "duty" inlet. A bad fixed duty is blamed on
				// the outlet.
				string dutyPort = spec is HeaterSpec.InletDuty ? "duty" : "out";
				ZeroFlow.RejectDuty(name, dutyPort, duty);
				temperature = inlet.Temperature;
				break;
		}

		var outlet = ZeroFlow.At(inlet, temperature, outletPressure);

		// Report a zero duty; a duty carried on an inlet places no energy stream of its own.
		IReadOnlyList<PortFeed<EnergyStream>> energyFeeds = spec is HeaterSpec.InletDuty
			? []
			: [new PortFeed<EnergyStream>("duty", [EnergyStream.OfMagnitude(EnergyKind.Heat, 0.0)])];
		return new HeaterReport(
			new UnitResult(new[] { new PortFeed<MaterialStream>("out", new[] { outlet }) }, energyFeeds),
			0.0, outlet.Temperature);
	}

	/// <summary>Flash the inlet at the resolved outlet temperature and constant pressure; the duty is the
	/// change in stream enthalpy times the flow.</summary>
	private static (PhaseEquilibrium Equilibrium, double Enthalpy, double Duty) AtTemperature(string name,
		MaterialStream inlet, double temperature, double outletPressure, UnitContext context) {
		var equilibrium = UnitFlash.Once(name, "out", inlet.Package,
			new FlashSpec.TP(temperature, outletPressure), UnitFeeds.Fractions(inlet), context);
		double enthalpy = equilibrium.Enthalpy;
		// For example, 2 mol/s going from −1000 to 500 J/mol gives 2 × 1500 = 3000 W. The value is
		// negative when the outlet temperature lies below the inlet.
		double duty = inlet.TotalMolarFlow * (enthalpy - inlet.Enthalpy);
		return (equilibrium, enthalpy, duty);
	}

	/// <summary>Read the heat duty off a heater's <c>"duty"</c> inlet.</summary>
	private static double ReadDuty(string name, UnitInputs inputs) {
		// Only the first stream on the "duty" inlet is read.
		var stream = UnitFeeds.Energy(inputs, "duty")[0];
		// Only heat is accepted. Shaft work is refused, since a heater has no shaft.
		if (stream.Kind != EnergyKind.Heat)
			throw new UnitOperationException(name, "duty",
				$"{name} duty inlet is shaft work. A heater duty is heat.");
		return stream.Power;
	}
}
