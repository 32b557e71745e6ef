using System;
using System.Collections.Generic;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Tear stream initialisation: a caller-supplied guess when one is given,
/// otherwise the cyclic component's feed blended by molar flow at one
/// temperature and pressure.
/// </summary>
internal static class TearSeed
{
    /// <summary>Seeds every tear stream of one cyclic component.</summary>
    internal static void Initialise(
        SolveSession session, SweepState state, int[] component,
        List<FlowsheetEdge> tears)
    {
        // The blend is built before any guess is looked up, so a cycle with no feed, or with an
        // upstream edge lacking a stream, is refused even when every tear has a guess.
        MaterialStream seed = Seed(session, state, component);
        foreach (FlowsheetEdge tear in tears)
        {
            bool hasGuess = session.Guesses.TryGetValue(
                tear.Name, out MaterialStream? guess);
            if (hasGuess)
            {
                state.Material[tear] = guess!;
                continue;
            }
            // Every tear without a guess starts from the one blend, whatever its position in the
            // cycle.
            state.Material[tear] = seed;
        }
    }

    /// <summary>Reads the tear streams back from the sweep state, in tear order.</summary>
    internal static List<MaterialStream> Read(
        SweepState state, List<FlowsheetEdge> tears)
    {
        var streams = new List<MaterialStream>(tears.Count);
        foreach (FlowsheetEdge tear in tears)
        {
            // A tear missing from the sweep state means the cycle was never seeded or swept, so
            // the read fails rather than returning a shorter list.
            if (!state.Material.TryGetValue(tear, out MaterialStream? stream))
            {
                throw new FlowsheetException(
                    $"Tear '{tear.Name}' has no stream.",
                    NotConvergedReason.NotSolved);
            }
            streams.Add(stream);
        }
        return streams;
    }

    /// <summary>
    /// The feed blend of one cyclic component: every feed the sweep will read
    /// when the cycle is visited, mixed at one temperature and pressure.
    /// </summary>
    private static MaterialStream Seed(
        SolveSession session, SweepState state, int[] component)
    {
        CompiledFlowsheet compiled = session.Compiled;

        // Get the component members' names once.
        var members = new HashSet<string>(StringComparer.Ordinal);
        foreach (int index in component)
        {
            members.Add(session.Units[index].Name);
        }

        // The feeds the sweep will read: each member's boundary feeds, then
        // every material edge into a member from a unit outside the
        // component, sorted into a stable order.
        var feeds = new List<StreamOrder.OrderedFeed>();
        foreach (KeyValuePair<PortAddress, List<MaterialStream>> group in
            session.MaterialFeeds)
        {
            PortAddress address = group.Key;
            if (!members.Contains(address.Unit))
            {
                continue;
            }
            foreach (MaterialStream stream in group.Value)
            {
                feeds.Add(new StreamOrder.OrderedFeed(address.Unit, address.Port, "", stream));
            }
        }
        foreach (FlowsheetEdge edge in compiled.Edges)
        {
            // Skip edges that end outside the component, that start inside it (the recycle
            // itself), or that carry energy.
            if (!members.Contains(edge.To.Unit)
                || members.Contains(edge.From.Unit)
                || compiled.OutgoingKind[edge.From] != PortKind.Material)
            {
                continue;
            }
            // An edge entering from outside must already hold a stream when the cycle is seeded.
            if (!state.Material.TryGetValue(edge, out MaterialStream? upstream))
            {
                throw new FlowsheetException(
                    $"Upstream edge '{edge.Name}' has no stream.",
                    NotConvergedReason.NoInitialFeed);
            }
            feeds.Add(new StreamOrder.OrderedFeed(
                edge.From.Unit, edge.From.Port, edge.Name, upstream));
        }
        // Sorting fixes the summation order and which feed supplies the package, whatever order
        // the dictionary and the edge list give.
        feeds.Sort(StreamOrder.CompareFeed);
        if (feeds.Count == 0)
        {
            // There is no material feed to initialise from.
            throw new FlowsheetException(
                "A cycle has no feed to initialise its tears from.",
                NotConvergedReason.NoInitialFeed);
        }

        // Accumulate the component-wise molar flows and the flow-weighted
        // temperature; the pressure is the lowest feed pressure.
        IFluidPackage package = feeds[0].Stream.Package;
        int count = package.Components.Count;
        var flows = new double[count];
        double total = 0, weighted = 0, lowestPressure = double.PositiveInfinity;
        foreach (StreamOrder.OrderedFeed feed in feeds)
        {
            MaterialStream stream = feed.Stream;
            // Every feed must share the first feed's package instance and component count, or the
            // element-wise sums would misalign.
            if (!ReferenceEquals(stream.Package, package)
                || stream.MolarFlows.Count != count)
            {
                throw new FlowsheetException(
                    "Tear initialisation feeds do not share one fluid package.",
                    NotConvergedReason.NoInitialFeed);
            }
            for (int i = 0; i < count; i++)
            {
                flows[i] += stream.MolarFlows[i];
            }
            total += stream.TotalMolarFlow;
            // Temperature is weighted by total molar flow: 2 mol/s at 300 K and 1 mol/s at 330 K
            // blend to 930 / 3 = 310 K.
            weighted += stream.TotalMolarFlow * stream.Temperature;
            if (stream.Pressure < lowestPressure)
            {
                lowestPressure = stream.Pressure;
            }
        }

        var molarFlows = new Quantity[count];
        for (int i = 0; i < count; i++)
        {
            molarFlows[i] = Quantity.MolePerSecond(flows[i]);
        }
        return MaterialStream.FromTP(
            package, Quantity.Kelvin(weighted / total),
            Quantity.Pascal(lowestPressure), molarFlows);
    }
}
