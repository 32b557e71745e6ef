namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// A distillation or absorption column: feeds into one stage each, a vapour and a liquid product out, with or
/// without a condenser.
/// </summary>
/// <remarks>
/// Its carried state is <see cref="ColumnWorkspace"/>; <see cref="Run(UnitInputs, UnitContext)"/> solves it with
/// <see cref="ColumnSolve.Solve(ColumnWorkspace, UnitContext, double)"/> and builds the products with
/// <see cref="ColumnProducts.Build"/>.
/// </remarks>
public sealed class Column : IUnitOperation
{
    /// <summary>Port name of the vapour that leaves the top stage.</summary>
    public const string OverheadPort = "overhead";

    /// <summary>Port name of the liquid that leaves the condenser.</summary>
    public const string DistillatePort = "distillate";

    /// <summary>Port name of the liquid that leaves the bottom stage.</summary>
    public const string BottomsPort = "bottoms";

    /// <summary>Port name of the condenser's energy stream; declared only when the spec has a condenser.</summary>
    public const string CondenserPort = "condenser";

    /// <summary>Port name of the reboiler's energy stream; always declared.</summary>
    public const string ReboilerPort = "reboiler";

    /// <summary>
    /// Creates a column named <paramref name="name"/>, its shape taken from <paramref name="spec"/>: one material
    /// inlet per entry of <see cref="ColumnSpec.Feeds"/>, the overhead, distillate, bottoms and
    /// <see cref="ReboilerPort"/> outlets, and <see cref="CondenserPort"/> when the spec has a condenser.
    /// </summary>
    /// <exception cref="ArgumentException"><paramref name="name"/> is null, empty or whitespace.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="spec"/> is null.</exception>
    public Column(string name, ColumnSpec spec)
    {
        Name = SpecRules.UnitName(name);
        System.ArgumentNullException.ThrowIfNull(spec);

        Spec = spec;
        // One inlet per feed, in spec order, each taking exactly one stream. Port names are used
        // as the spec gives them.
        Port[] material = new Port[spec.Feeds.Count];
        for (int i = 0; i < material.Length; i++)
        {
            material[i] = new Port(spec.Feeds[i].Port, PortKind.Material, PortCount.Exactly(count: 1));
        }

        // Wrapping the array means callers cannot cast Inlets back to an array and write to it.
        Inlets = Array.AsReadOnly(material);

        IReadOnlyList<Port> outlets;
        // Any condenser kind other than None adds the condenser energy port. The distillate port
        // is declared either way.
        if (spec.Condenser != CondenserKind.None)
        {
            outlets =
            [
                new Port(OverheadPort, PortKind.Material, PortCount.Exactly(count: 1)),
                new Port(DistillatePort, PortKind.Material, PortCount.Exactly(count: 1)),
                new Port(BottomsPort, PortKind.Material, PortCount.Exactly(count: 1)),
                new Port(CondenserPort, PortKind.Energy, PortCount.Exactly(count: 1)),
                new Port(ReboilerPort, PortKind.Energy, PortCount.Exactly(count: 1)),
            ];
        }
        else
        {
            // No condenser: no condenser energy port.
            outlets =
            [
                new Port(OverheadPort, PortKind.Material, PortCount.Exactly(count: 1)),
                new Port(DistillatePort, PortKind.Material, PortCount.Exactly(count: 1)),
                new Port(BottomsPort, PortKind.Material, PortCount.Exactly(count: 1)),
                new Port(ReboilerPort, PortKind.Energy, PortCount.Exactly(count: 1)),
            ];
        }

        Outlets = outlets;
    }

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public IReadOnlyList<Port> Inlets { get; }

    /// <inheritdoc />
    public IReadOnlyList<Port> Outlets { get; }

    /// <summary>Its shape: which stage each feed meets, the pressure profile, the condensing mode and the duties.</summary>
    public ColumnSpec Spec { get; }

    UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);

    /// <inheritdoc cref="Run(UnitInputs, UnitContext)" />
    public ColumnReport Run(UnitInputs inlets, UnitContext context) =>
        UnitFailures.Call(Name, BottomsPort, () => RunCore(inlets, context));

    private ColumnReport RunCore(UnitInputs inlets, UnitContext context)
    {
        UnitFeeds.Require(Name, Inlets, inlets, context);
        // The first feed's package and component count are the reference that every feed, this one
        // included, is checked against.
        MaterialStream first = UnitFeeds.Material(inlets, Spec.Feeds[0].Port)[0];
        IFluidPackage package = first.Package;
        int components = package.Components.Count;
        List<MaterialStream> feeds = new(Spec.Feeds.Count);
        ColumnWorkspace workspace = new(Name, Spec, package, components);
        double heat = 0.0;
        double flow = 0.0;
        foreach (ColumnFeed feed in Spec.Feeds)
        {
            // Looked up by port name, not by position.
            MaterialStream stream = UnitFeeds.Material(inlets, feed.Port)[0];
            // The package must be the same instance, not merely an equal one.
            if (!ReferenceEquals(stream.Package, package) || stream.MolarFlows.Count != components)
            {
                throw new UnitOperationException(Name, feed.Port,
                    Name + " inlets must share one fluid package and one component list.");
            }

            // Keeps every feed in spec order, zero-flow ones included.
            feeds.Add(stream);

            // A zero-flow feed is not added to the column, but still goes to the products' feed list.
            if (ZeroFlow.Is(stream))
            {
                continue;
            }

            // The flow-weighted feed temperature seeds the solve.
            workspace.AddFeed(feed.Stage - 1, stream);
            heat += stream.Temperature * stream.TotalMolarFlow;
            flow += stream.TotalMolarFlow;
        }

        // Feeds of 20 mol/s at 320 K and 60 mol/s at 360 K seed (6400 + 21600) / 80 = 350 K. If
        // every feed is zero-flow, the first feed's temperature is used.
        double feedTemperature = flow > 0.0 ? heat / flow : first.Temperature;
        ColumnSolve.Solve(workspace, context, feedTemperature);

        return ColumnProducts.Build(workspace, context, feeds);
    }
}
