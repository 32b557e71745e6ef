using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics;
using Mimebex.Engineering.Thermodynamics.Flash;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// An isentropic expander: 1 material inlet &#8594; material outlet + an energy work stream.
/// </summary>
/// <remarks>
/// The spec is checked for expander use when the unit is built, so an infeasible
/// configuration is a construction-time error.
/// </remarks>
public sealed class Expander : IUnitOperation
{
  public const string InletPort = "in", OutletPort = "out", WorkPort = "work";

  public Expander(string name, MachineSpec spec)
  {
    Name = SpecRules.UnitName(name);
    ArgumentNullException.ThrowIfNull(spec);
    // The spec is checked before it is stored, so a rejected spec leaves no unit built.
    spec.AcceptExpander();
    Spec = spec;
    Inlets = [new Port(InletPort, PortKind.Material, PortCount.Exactly(1))];   // material feed, exactly one
    Outlets = [new Port(OutletPort, PortKind.Material, PortCount.Exactly(1)),
      new Port(WorkPort, PortKind.Energy, PortCount.Exactly(1))];
  }

  public string Name { get; }
  public IReadOnlyList<Port> Inlets { get; }
  public IReadOnlyList<Port> Outlets { get; }
  public MachineSpec Spec { get; }

  UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);

  /// <summary>
  /// Failures raised while running are reported against the outlet port.
  /// </summary>
  public MachineReport Run(UnitInputs inlets, UnitContext context) =>
    UnitFailures.Call(Name, OutletPort, () => RunCore(inlets, context));

  /// <summary>The single-material-inlet convenience form.</summary>
  public MachineReport Run(MaterialStream inlet, UnitContext? context = null)
  {
    ArgumentNullException.ThrowIfNull(inlet);
    // A missing context is replaced by a fresh default one.
    return Run(UnitInputs.Single(InletPort, inlet), context ?? new UnitContext());
  }

  private MachineReport RunCore(UnitInputs inlets, UnitContext context)
  {
    MaterialStream inlet = UnitFeeds.Single(Name, Inlets, inlets, context, InletPort);
    IsentropicMachine.Step step = IsentropicMachine.Solve(
      Name, OutletPort, WorkPort, inlet, Spec, extracts: true, inletPower: null, context: context);
    var diag = new List<Diagnostic>();
    UnitResult result = IsentropicMachine.ToResult(OutletPort, WorkPort, step, diag);
    return MachineReport.From(step, result);
  }
}
