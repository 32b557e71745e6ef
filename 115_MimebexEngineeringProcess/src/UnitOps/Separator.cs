using Mimebex.Engineering.Core;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Splits one stream into its phases: a gas–liquid separator, or a three-phase one that also holds
/// hydrocarbon liquid apart from a free-water phase.
///
/// The inlet is flashed at the resolved pressure and at the inlet enthalpy plus any specified
/// duty; the outlets are the phases of that flash.
/// </summary>
/// <remarks>
/// <para>
/// <b>A zero-flow inlet has nothing to split.</b> Each outlet is then the empty stream its phase
/// would hold, at the resolved pressure, and a non-zero duty is refused.
/// </para>
/// <para>
/// The duty comes either from the spec or from the optional <see cref="DutyPort"/>, never both.
/// </para>
/// </remarks>
public sealed class Separator : IUnitOperation
{
    /// <summary>The inlet port.</summary>
    public const string FeedPort = "feed";

    /// <summary>The optional port that takes a heat source or sink as power.</summary>
    public const string DutyPort = "duty";

    /// <summary>The gas port of either configuration.</summary>
    public const string GasPort = "gas";

    /// <summary>The liquid port of a gas–liquid separator.</summary>
    public const string LiquidPort = "liquid";

    /// <summary>The hydrocarbon-liquid port of a three-phase separator.</summary>
    public const string OilPort = "oil";

    /// <summary>The free-water port of a three-phase separator.</summary>
    public const string WaterPort = "water";

    /// <inheritdoc/>
    public string Name { get; }

    /// <inheritdoc/>
    public IReadOnlyList<Port> Inlets { get; }

    /// <inheritdoc/>
    public IReadOnlyList<Port> Outlets { get; }

    /// <summary>What this operation resolves to.</summary>
    public SeparatorSpec Spec { get; }

    /// <summary>Builds one at <paramref name="name"/>.</summary>
    public Separator(string name, SeparatorSpec spec)
    {
        Name = SpecRules.UnitName(name);
        ArgumentNullException.ThrowIfNull(spec);
        Spec = spec;

        Inlets =
        [
            new Port(FeedPort, PortKind.Material, PortCount.AtLeast(1)),
            new Port(DutyPort, PortKind.Energy, PortCount.Optional(1)),
        ];

        // The outlet ports are fixed by the phase configuration when the unit is built. A
        // three-phase unit has gas, oil and water; any other has gas and liquid.
        Outlets = spec.Phases == SeparatorPhases.ThreePhase
            ? [new Port(GasPort, PortKind.Material, PortCount.Exactly(1)), new Port(OilPort, PortKind.Material, PortCount.Exactly(1)), new Port(WaterPort, PortKind.Material, PortCount.Exactly(1))]
            : [new Port(GasPort, PortKind.Material, PortCount.Exactly(1)), new Port(LiquidPort, PortKind.Material, PortCount.Exactly(1))];
    }

    /// <inheritdoc/>
    public UnitResult Run(UnitInputs inlets, UnitContext context)
        => UnitFailures.Call(Name, FeedPort, () => RunCore(inlets, context));

    /// <summary>The single-inlet form; <paramref name="context"/> defaults to empty.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="feed"/> is <see langword="null"/>.</exception>
    public UnitResult Run(MaterialStream feed, UnitContext? context = null)
    {
        ArgumentNullException.ThrowIfNull(feed, FeedPort);

        return Run(UnitInputs.Single(FeedPort, feed), context ?? new UnitContext());
    }

    private UnitResult RunCore(UnitInputs inlets, UnitContext context)
    {
        UnitFeeds.Require(Name, Inlets, inlets, context);

        IReadOnlyList<MaterialStream> material = UnitFeeds.Material(inlets, FeedPort);
        // The duty is read before the zero-flow check. A duty given twice, or shaft work on the
        // duty port, therefore throws even at zero flow.
        double duty = HeatDuty(UnitFeeds.Energy(inlets, DutyPort));

        // An inlet with no flow has nothing to split: every outlet is the empty stream its phase
        // would hold.
        MaterialStream? allEmpty = InletMix.AllEmpty(Name, FeedPort, material);

        // This branch must come before InletMix.Of and the division by total molar flow below.
        if (allEmpty is not null)
        {
            return AtZeroFlow(allEmpty, duty);
        }

        InletMix inlet = InletMix.Of(Name, FeedPort, material);

        // The pressure is resolved against the lowest inlet pressure. The passive check below uses
        // that same pressure.
        double pressure = Spec.Resolve(inlet.MinimumPressure, Name);

        // A separator is passive: the outlet pressure may equal the inlet's but not exceed it.
        PassivePressure.RejectRise(Name, FeedPort, pressure, inlet.MinimumPressure, lowest: true);

        // The flash runs at the resolved pressure and at the inlet's enthalpy plus the specified heat.
        double inletEnthalpy = inlet.Enthalpy;

        // The duty in W over the molar flow gives a molar enthalpy increment. For example, 5000 W
        // over 50 mol/s adds 100 J/mol. A positive duty heats.
        double heatedEnthalpy = inletEnthalpy + duty / inlet.TotalMolarFlow;

        PhaseEquilibrium equilibrium = UnitFlash.Once(
            Name,
            FeedPort,
            inlet.Package,
            new FlashSpec.PH(pressure, heatedEnthalpy),
            inlet.Fractions,
            context);

        List<EquilibriumPhase> gas = OfKind(equilibrium, PhaseKind.Vapor);
        List<EquilibriumPhase> hydrocarbon = OfKind(equilibrium, PhaseKind.Liquid);
        List<EquilibriumPhase> aqueous = OfKind(equilibrium, PhaseKind.Aqueous);

        List<Diagnostic> diagnostics = [];

        if (Spec.Phases == SeparatorPhases.ThreePhase)
        {
            WarnIfPhaseCapped(inlet.Package, diagnostics);
        }

        if (equilibrium.PhaseLimitReached)
        {
            diagnostics.Add(new Diagnostic(
                DiagnosticSeverity.Warning,
                "The flash stopped at its phase limit. This split is that answer."));
        }

        // Every outlet is shifted by the same offset between the target enthalpy and the flash's.
        double closure = heatedEnthalpy - equilibrium.Enthalpy;

        PortFeed<MaterialStream>[] material_hPhases;

        if (Spec.Phases == SeparatorPhases.ThreePhase)
        {
            material_hPhases =
            [
                Outlet(GasPort, gas, inlet, equilibrium, closure),
                Outlet(OilPort, hydrocarbon, inlet, equilibrium, closure),
                Outlet(WaterPort, aqueous, inlet, equilibrium, closure),
            ];
        }
        else
        {
            // Two-phase outlets put the condensed phase first. Every other non-vapour phase with
            // positive fraction follows it. With no condensed phase the liquid list stays empty.
            EquilibriumPhase? condensed = PhaseRoles.Condensed(equilibrium);
            List<EquilibriumPhase> liquid = [];

            if (condensed is not null)
            {
                liquid.Add(condensed);

                foreach (EquilibriumPhase phase in equilibrium.Phases)
                {
                    // The reference check keeps the condensed phase from being added twice.
                    if (phase.Fraction > 0 && phase.Kind != PhaseKind.Vapor && !ReferenceEquals(phase, condensed))
                    {
                        liquid.Add(phase);
                    }
                }
            }

            // An aqueous phase is not refused here. It goes to the liquid port, and only a warning
            // is raised.
            if (aqueous.Count > 0)
            {
                diagnostics.Add(new Diagnostic(
                    DiagnosticSeverity.Warning,
                    $"An aqueous phase formed and was sent to the {LiquidPort} port. The {LiquidPort} outlet "
                    + liquid.Count switch
                    {
                        1 => "holds one liquid phase.",
                        2 => "is two-phase.",
                        _ => $"holds {liquid.Count} liquid phases.",
                    }));
            }

            material_hPhases =
            [
                Outlet(GasPort, gas, inlet, equilibrium, closure),
                Outlet(LiquidPort, liquid, inlet, equilibrium, closure),
            ];
        }

        // Energy is closed only after every outlet exists, because the closure reads all outlet
        // flows and enthalpies together.
        CloseEnergy(material_hPhases, inlet, heatedEnthalpy);

        return new UnitResult(material_hPhases, [], diagnostics);
    }

    /// <summary>
    /// The zero-flow answer: every outlet is the empty stream at the resolved pressure.
    /// </summary>
    private UnitResult AtZeroFlow(MaterialStream empty, double duty)
    {
        // The error names the feed port when the spec carries the duty, and the duty port
        // otherwise. HeatDuty has already refused both at once.
        ZeroFlow.RejectDuty(Name, Spec.Duty != 0.0 ? FeedPort : DutyPort, duty);

        double pressure = Spec.Resolve(empty.Pressure, Name);

        PassivePressure.RejectRise(Name, FeedPort, pressure, empty.Pressure, lowest: true);

        string[] portNames = Spec.Phases == SeparatorPhases.ThreePhase
            ? [GasPort, OilPort, WaterPort]
            : [GasPort, LiquidPort];

        PortFeed<MaterialStream>[] outlets = new PortFeed<MaterialStream>[portNames.Length];

        for (int i = 0; i < portNames.Length; i++)
        {
            // Every empty outlet keeps the inlet temperature at the resolved pressure.
            outlets[i] = new PortFeed<MaterialStream>(portNames[i], [ZeroFlow.At(empty, empty.Temperature, pressure, null)]);
        }

        List<Diagnostic> diagnostics = [];

        if (Spec.Phases == SeparatorPhases.ThreePhase)
        {
            WarnIfPhaseCapped(empty.Package, diagnostics);
        }

        return new UnitResult(outlets, [], diagnostics);
    }

    private double HeatDuty(IReadOnlyList<EnergyStream> streams)
    {
        // Having both sources throws even if the port power sums to zero. A zero spec duty with
        // the port connected is accepted.
        if (Spec.Duty != 0 && streams.Count > 0)
        {
            throw new UnitOperationException(Name, DutyPort, $"{Name} duty is {Spec.Duty:G6} W and port '{DutyPort}' is connected. A separator takes one duty source.");
        }

        double duty = Spec.Duty;

        // Several duty streams are summed onto the spec duty.
        foreach (EnergyStream stream in streams)
        {
            if (stream.Kind != EnergyKind.Heat)
            {
                throw new UnitOperationException(Name, DutyPort, Name + " port 'duty' takes heat. Shaft work is not a separator duty.");
            }

            duty += stream.Power;
        }

        return duty;
    }

    private PortFeed<MaterialStream> Outlet(
        string port,
        IReadOnlyList<EquilibriumPhase> phases,
        InletMix mix,
        PhaseEquilibrium equilibrium,
        double enthalpyShift)
    {
        // A missing phase still gets a stream. It carries the mixed-inlet composition at zero
        // flow, so the port is never left without one.
        if (phases.Count == 0)
        {
            // The phase does not exist: an empty stream, addressed from this flash's own package and
            // shifted by the same enthalpy offset.
            double outletEnthalpy = mix.Enthalpy + enthalpyShift;
            MaterialStream exotic = MaterialStream.AdoptZero(mix.Package, equilibrium, mix.Fractions, outletEnthalpy,
                new FlashSpec.PH(equilibrium.P, outletEnthalpy));

            return new PortFeed<MaterialStream>(port, [exotic]);
        }

        double[] flows;
        double enthalpy;
        PhaseEquilibrium outlet;

        try
        {
            flows = FlashedPhases.MolarFlows(phases, mix.TotalMolarFlow, mix.Flows.Length);
            enthalpy = FlashedPhases.Enthalpy(phases) + enthalpyShift;
            outlet = PhaseEquilibrium.FromPhases(equilibrium, phases);
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException)
        {
            throw new UnitOperationException(Name, port, $"{Name} could not build the outlet on port '{port}'. {exception.Message}", exception);
        }

        MaterialStream stream = MaterialStream.Adopt(
            mix.Package,
            outlet,
            flows,
            enthalpy,
            new FlashSpec.PH(outlet.P, enthalpy));

        return new PortFeed<MaterialStream>(port, [stream]);
    }

    /// <summary>The global energy balance: the outlet enthalpies carry the specified heat.</summary>
    private void CloseEnergy(PortFeed<MaterialStream>[] material, InletMix mix, double specifiedEnthalpy)
    {
        List<double[]> flows = [];
        List<int> kept = [];

        for (int i = 0; i < material.Length; i++)
        {
            MaterialStream stream = material[i].Streams[0];

            // Zero-flow outlets are left out, so they take no species and no enthalpy from the
            // closure.
            if (stream.TotalMolarFlow > 0)
            {
                flows.Add(UnitFeeds.Flows(stream));
                kept.Add(i);
            }
        }

        // With no flowing outlet there is nothing to balance.
        if (flows.Count == 0)
        {
            return;
        }

        // The species balance is closed first, so the energy shift below acts on the final flows.
        FlashedPhases.CloseFlows(Name, [.. kept.Select(k => material[k].Port)], flows, mix.Flows);

        double rate = 0;
        double total = 0;

        for (int j = 0; j < flows.Count; j++)
        {
            double molar = 0;

            foreach (double value in flows[j])
            {
                molar += value;
            }

            rate += molar * material[kept[j]].Streams[0].Enthalpy;
            total += molar;
        }

        // This is one molar enthalpy shift shared across the kept outlets. For example, 100 mol/s
        // at a target of 200 J/mol needs 20000 W. If the outlets carry 19900 W on 100 mol/s, each
        // is raised by 1 J/mol.
        double shift = (mix.TotalMolarFlow * specifiedEnthalpy - rate) / total;

        for (int j = 0; j < flows.Count; j++)
        {
            int p = kept[j];
            MaterialStream stream = material[p].Streams[0];

            // Every kept outlet is shifted by the same molar enthalpy.
            double shiftedEnthalpy = stream.Enthalpy + shift;

            MaterialStream shifted = MaterialStream.Adopt(
                stream.Package,
                stream.Equilibrium,
                [.. flows[j]],
                shiftedEnthalpy,
                new FlashSpec.PH(stream.Pressure, shiftedEnthalpy));

            material[p] = new PortFeed<MaterialStream>(material[p].Port, [shifted]);
        }
    }

    private static void WarnIfPhaseCapped(IFluidPackage package, List<Diagnostic> diagnostics)
    {
        int? cap = package.PhaseCap;

        // A null cap fails the pattern, so no warning is given. Only a declared cap below three
        // warns.
        if (cap is < 3)
        {
            diagnostics.Add(new Diagnostic(DiagnosticSeverity.Warning, $"The fluid package phase cap is {cap}. Free water is sent to the {OilPort} port."));
        }
    }

    private static List<EquilibriumPhase> OfKind(PhaseEquilibrium equilibrium, PhaseKind kind)
    {
        List<EquilibriumPhase> phases = [];

        foreach (EquilibriumPhase phase in equilibrium.Phases)
        {
            // Phases with zero fraction are skipped. A port whose phases are all skipped becomes
            // the empty stream built in Outlet.
            if (phase.Kind == kind && phase.Fraction > 0)
            {
                phases.Add(phase);
            }
        }

        return phases;
    }
}
