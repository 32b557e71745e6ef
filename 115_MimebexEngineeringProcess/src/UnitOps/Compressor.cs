/*
 * Wraps an isentropic-machine solve as a process unit with one material inlet and one material
 * outlet. The work port is an energy inlet when the spec is InletPower, and an energy outlet
 * otherwise. Each run takes the single material inlet and, for InletPower, reads and checks the
 * shaft power. It solves the machine step, warns if the inlet is not single-phase vapour, and
 * packs the result. For InletPower the result holds only the material outlet.
 */
namespace Mimebex.Engineering.Process.UnitOps;

public sealed class Compressor : IUnitOperation
{
    public const string InletPort = "in";

    public const string OutletPort = "out";

    public const string WorkPort = "work";

    public Compressor(string name, MachineSpec spec)
    {
        Name = SpecRules.UnitName(name);
        ArgumentNullException.ThrowIfNull(spec);
        // The spec itself rejects settings that do not apply to a compressor before it is stored.
        spec.AcceptCompressor();

        Spec = spec;
        Port material = new(InletPort, PortKind.Material, PortCount.Exactly(1));
        Port product = new(OutletPort, PortKind.Material, PortCount.Exactly(1));
        Port work = new(WorkPort, PortKind.Energy, PortCount.Exactly(1));
        if (spec is MachineSpec.InletPower)
        {
            Inlets = [material, work];
            Outlets = [product];
        }
        else
        {
            Inlets = [material];
            Outlets = [product, work];
        }
    }

    public string Name { get; }

    public IReadOnlyList<Port> Inlets { get; }

    public IReadOnlyList<Port> Outlets { get; }

    public MachineSpec Spec { get; }

    UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);

    /// <summary>
    /// Routes the run through UnitFailures.Call, which reports any failure against the outlet port.
    /// </summary>
    public MachineReport Run(UnitInputs inlets, UnitContext context) => UnitFailures.Call(Name, OutletPort, () => RunCore(inlets, context));

    public MachineReport Run(MaterialStream inlet, UnitContext? context = null)
    {
        ArgumentNullException.ThrowIfNull(inlet);
        // This overload carries only a material stream, so an InletPower spec cannot be served
        // here.
        if (Spec is MachineSpec.InletPower) throw new UnitOperationException(Name, WorkPort, Name + " reads a shaft-work inlet. Pass UnitInputs with the work stream.");
        return Run(UnitInputs.Single(InletPort, inlet), context ?? new UnitContext());
    }

    private MachineReport RunCore(UnitInputs inlets, UnitContext context)
    {
        MaterialStream inlet = UnitFeeds.Single(Name, Inlets, inlets, context, InletPort);
        double? inletWork = Spec is MachineSpec.InletPower ? ReadWork(inlets) : null;
        IsentropicMachine.Step step = IsentropicMachine.Solve(Name, OutletPort, WorkPort, inlet, Spec, false, inletWork, context);
        List<Diagnostic> findings = [];
        if (!SinglePhase.IsVapour(inlet.Equilibrium)) findings.Add(new Diagnostic(DiagnosticSeverity.Warning, Name + " inlet is not a single-phase vapour."));
        UnitResult result = Spec is MachineSpec.InletPower
            ? IsentropicMachine.MaterialOnly(OutletPort, step, findings)
            : IsentropicMachine.ToResult(OutletPort, WorkPort, step, findings);
        return MachineReport.From(step, result);
    }

    private double ReadWork(UnitInputs inputs)
    {
        // Uses the first energy stream on the work port.
        EnergyStream stream = UnitFeeds.Energy(inputs, WorkPort)[0];
        if (stream.Kind != EnergyKind.Work) throw new UnitOperationException(Name, WorkPort, Name + " work inlet is heat. A compressor takes shaft work.");
        // The negated test rejects zero, negative and NaN power.
        if (!(stream.Power > 0)) throw new UnitOperationException(Name, WorkPort, $"{Name} shaft power is {stream.Power:G6} W. A compressor inlet power must be positive, [W].");
        return stream.Power;
    }
}
