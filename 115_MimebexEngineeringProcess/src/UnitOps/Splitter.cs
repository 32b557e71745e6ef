
namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Cuts one feed into as many outlet streams as its spec names, each a
/// declared fraction of the feed according to the spec.
/// </summary>
/// <remarks>
/// <para>
/// The fractions are the whole relation between the outlets, and the spec
/// carries them, each checked once. A splitter holds nothing, and the feed and
/// each outlet share a package. Each outlet is adopted at the feed's own
/// composition and specific enthalpy, and at the fraction the spec answers for
/// it.
/// </para>
/// <para>
/// A fraction applies to every component's molar flow alike, so the mass flow
/// is split in the same proportion.
/// </para>
/// <para>
/// Composition and energy are invariant; only the magnitude of flow is
/// distributed. The cut is exact on flows: the outlet with the largest fraction
/// holds the remainder, so the outlets sum back to the feed and no flow is
/// created or lost. A feed without flow leaves every outlet without flow, at
/// the feed's temperature and pressure.
/// </para>
/// </remarks>
public sealed class Splitter : IUnitOperation
{
    /// <summary>The one material inlet port.</summary>
    public const string InletPort = "in";

    /// <summary>
    /// The ports are fixed here from the spec's count and never change afterwards.
    /// </summary>
    public Splitter(string name, SplitterSpec spec)
    {
        Name = SpecRules.UnitName(name);
        ArgumentNullException.ThrowIfNull(spec);
        Spec = spec;

        Inlets = [new Port(InletPort, PortKind.Material, PortCount.Exactly(1))];

        // Every outlet is named by its index, so the unit addresses the ones its
        // spec declares by number rather than by a name it must publish.
        var count = spec.OutletCount;
        var ports = new Port[count];
        for (var i = 0; i < count; i++)
        {
            // Index 0 is named "out1".
            ports[i] = new Port(OutletName(i), PortKind.Material, PortCount.Exactly(1));
        }

        Outlets = Array.AsReadOnly(ports);
    }

    public string Name { get; }

    public IReadOnlyList<Port> Inlets { get; }

    public IReadOnlyList<Port> Outlets { get; }

    public SplitterSpec Spec { get; }

    /// <summary>The outlet's port name, by its position.</summary>
    public static string OutletName(int index) => $"out{index + 1}";

    /// <summary>
    /// Argument and invalid-operation failures inside RunCore reach the caller as a
    /// UnitOperationException naming this unit and the inlet port.
    /// </summary>
    public UnitResult Run(UnitInputs inlets, UnitContext context) =>
        UnitFailures.Call(Name, InletPort, () => RunCore(inlets, context));

    public UnitResult Run(MaterialStream inlet, UnitContext? context = null)
    {
        ArgumentNullException.ThrowIfNull(inlet);
        // A null context is replaced by a new default one.
        return Run(UnitInputs.Single(InletPort, inlet), context ?? new UnitContext());
    }

    private UnitResult RunCore(UnitInputs inlets, UnitContext context)
    {
        // Cancellation is checked before any inlet is read.
        context.Cancellation.ThrowIfCancellationRequested();
        var feed = UnitFeeds.Single(Name, Inlets, inlets, context, InletPort);

        // A feed with no flow is handled before splitting. Every outlet is then made by
        // ZeroFlow.At at the feed's temperature and pressure.
        if (ZeroFlow.Is(feed))
        {
            return PassThrough(feed);
        }

        var flows = SplitFlows(UnitFeeds.Flows(feed));
        var feedFractions = UnitFeeds.Fractions(feed);
        var outlets = new PortFeed<MaterialStream>[flows.Length];
        for (var o = 0; o < flows.Length; o++)
        {
            var stream = flows[o];
            var total = 0.0;
            for (var i = 0; i < stream.Length; i++)
            {
                total += stream[i];
            }

            // An outlet at fraction 0 has all-zero flows, which carry no composition, so it is
            // adopted with the feed's mole fractions instead.
            var outlet = total > 0
                ? MaterialStream.Adopt(feed.Package, feed.Equilibrium, stream,
                    feed.Enthalpy, feed.Spec)
                : MaterialStream.AdoptZero(feed.Package, feed.Equilibrium,
                    feedFractions, feed.Enthalpy, feed.Spec);
            outlets[o] = new PortFeed<MaterialStream>(
                OutletName(o), [outlet]);
        }

        return new UnitResult(outlets, Array.Empty<PortFeed<EnergyStream>>());
    }

    // A feed without flow leaves each outlet without flow, at its own
    // temperature and pressure.
    private UnitResult PassThrough(MaterialStream inlet)
    {
        var outlets = new PortFeed<MaterialStream>[Spec.OutletCount];
        for (var o = 0; o < outlets.Length; o++)
        {
            var outlet = ZeroFlow.At(inlet, inlet.Temperature, inlet.Pressure, inlet.Spec);
            outlets[o] = new PortFeed<MaterialStream>(
                OutletName(o), [outlet]);
        }

        return new UnitResult(outlets, Array.Empty<PortFeed<EnergyStream>>());
    }

    // Each outlet but one takes its fraction of every component's flow; the
    // outlet with the largest fraction, the last of any tie, takes the
    // remainder, so the outlets sum back to the feed.
    private double[][] SplitFlows(double[] feed)
    {
        var outletCount = Spec.OutletCount;
        var defined = 0;
        // The >= hands a tie to the later outlet. With fractions {0.4, 0.2, 0.4}, "out3" takes the
        // remainder.
        for (var i = 1; i < outletCount; i++)
        {
            if (Spec.FractionAt(i) >= Spec.FractionAt(defined))
            {
                defined = i;
            }
        }

        var result = new double[outletCount][];
        for (var s = 0; s < outletCount; s++)
        {
            result[s] = new double[feed.Length];
        }

        for (var i = 0; i < feed.Length; i++)
        {
            var value = feed[i];
            var moved = 0.0;
            for (var s = 0; s < outletCount; s++)
            {
                if (s == defined)
                {
                    continue;
                }

                var portion = Spec.FractionAt(s) * value;
                if (portion < 0)
                {
                    portion = 0;
                }

                result[s][i] = portion;
                moved += portion;
            }

            // Example: a flow of 10 at {0.3, 0.7} puts 3 in out1 and 10 - 3 = 7 in out2, so the
            // outlets sum exactly to the feed.
            var remainder = value - moved;
            if (remainder < 0)
            {
                remainder = 0;
            }

            result[defined][i] = remainder;
        }

        return result;
    }
}
