using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics;
using Mimebex.Engineering.Thermodynamics.Flash;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// A heater with one material feed, one material outlet and one duty port. An inlet-duty
/// spec reads the duty from an energy inlet; every other spec reports the duty on an
/// energy outlet.
/// </summary>
public sealed class Heater : IUnitOperation
{
  public const string InletPort = "in", OutletPort = "out", DutyPort = "duty";

  public Heater(string name, HeaterSpec spec)
  {
    Name = SpecRules.UnitName(name);
    ArgumentNullException.ThrowIfNull(spec);
    Spec = spec;
    (IReadOnlyList<Port> inlets, IReadOnlyList<Port> outlets) = Ports(spec);
    Inlets = inlets;
    Outlets = outlets;
  }

  public string Name { get; }
  public IReadOnlyList<Port> Inlets { get; }
  public IReadOnlyList<Port> Outlets { get; }
  public HeaterSpec Spec { get; }

  UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);

  public HeaterReport Run(UnitInputs inlets, UnitContext context) =>
    UnitFailures.Call(Name, OutletPort, () => HeaterRun.Evaluate(Name, Spec, Inlets, inlets, context));

  /// <summary>The material-inlet convenience form — for specs that need no duty inlet.</summary>
  public HeaterReport Run(MaterialStream inlet, UnitContext? context = null)
  {
    ArgumentNullException.ThrowIfNull(inlet);
    // This form supplies only the material inlet, so an inlet-duty spec would lack its energy
    // feed. It is rejected here before any run starts.
    if (Spec is HeaterSpec.InletDuty)
      throw new UnitOperationException(
        Name, DutyPort, $"{Name} reads a duty inlet. Pass UnitInputs with the duty stream.");
    return Run(UnitInputs.Single(InletPort, inlet), context ?? new UnitContext());
  }

  /// <summary>
  /// An inlet-duty spec puts the duty port among the inlets; otherwise the duty is an outlet
  /// beside the material outlet.
  /// </summary>
  private static (IReadOnlyList<Port>, IReadOnlyList<Port>) Ports(HeaterSpec spec)
  {
    var material = new Port(InletPort, PortKind.Material, PortCount.Exactly(1));
    var outlet = new Port(OutletPort, PortKind.Material, PortCount.Exactly(1));
    var duty = new Port(DutyPort, PortKind.Energy, PortCount.Exactly(1));
    // An inlet-duty spec consumes the duty stream as an inlet. Every other spec emits the computed
    // duty as a second outlet.
    return spec is HeaterSpec.InletDuty
      ? ([material, duty], [outlet])
      : ([material], [outlet, duty]);
  }
}

/// <summary>
/// The result of a <see cref="Mimebex.Engineering.Process.UnitOps.Heater"/>.
/// </summary>
public sealed record HeaterReport : UnitReport
{
  /// <summary>
  /// The report keeps the unit result together with the duty and the solved outlet temperature.
  /// </summary>
  public HeaterReport(UnitResult result, double duty, double outletTemperature)
    : base(result)
  {
    Duty = duty;
    OutletTemperature = outletTemperature;
  }

  /// <summary>The heat actually delivered.</summary>
  public double Duty { get; }

  /// <summary>The temperature the solver landed on.</summary>
  public double OutletTemperature { get; }
}
