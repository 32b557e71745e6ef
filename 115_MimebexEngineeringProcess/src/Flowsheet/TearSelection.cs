using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Tear minimisation. A cyclic component's automatic material streams and its
/// dependency-only set links form one weighted feedback arc set, so the solver
/// converges the fewest independent loops those together imply.
/// </summary>
internal static class TearSelection
{
    /// <summary>
    /// These values go in the candidate's component-count slot. A set link carries 100000 and an
    /// edge with an unknown stream carries 10000, so both rank above any scored edge with fewer
    /// than 10000 components.
    /// </summary>
    private const int SetDependencyWeight = 100000;
    private const int UnknownStreamWeight = 10000;

    /// <summary>
    /// Chooses the component's tear set: the caller's <see cref="SolveOptions.TearSelector"/>
    /// returns the mixed tear indices, where an index below the material edge
    /// count names a material edge and one at or above it names a set link.
    /// </summary>
    internal static TearPlan Choose(
        SolveSession session, SolveOptions options, CyclicComponent component)
    {
        CompiledFlowsheet compiled = session.Compiled;

        // An all-energy cycle (energy edges forming a cycle, with no material
        // edge in it) cannot be torn, so it is refused.
        string? energyCycle = EnergyOnlyCycle(compiled, component);
        // This check runs before any candidate is built, so the selector never sees a component
        // whose energy edges alone close a loop.
        if (energyCycle != null)
        {
            throw new FlowsheetException(
                "A cycle of only energy edges cannot be torn. Energy tears are " +
                "unsupported. Cycle: " + energyCycle + ".",
                NotConvergedReason.EnergyTear);
        }

        // One local index space over the component, shared by every candidate,
        // so a tear edge and a set link over the same unit pair agree which
        // end is which.
        Dictionary<int, int> local = LocalIndex(component.Nodes);
        // Membership is by global unit index; the scorer uses it to spot inlets fed from inside
        // the component.
        var members = new HashSet<int>(component.Nodes);

        FlowsheetEdge[] edges = component.InternalEdges;
        SetLink[] links = component.InternalLinks;

        // One candidate per edge or link: component edges first, then
        // component links, so a chosen index below the edge count names an edge.
        var candidates = new List<TearCandidate>(edges.Length + links.Length);
        foreach (FlowsheetEdge edge in edges)
        {
            // Edge ends are unit names mapped to global indices first; the set link ends below are
            // already global indices.
            int tail = local[compiled.Index[edge.From.Unit]];
            int head = local[compiled.Index[edge.To.Unit]];
            if (!IsMaterial(compiled, edge))
            {
                if (edge.Preference == TearPreference.Tear)
                {
                    // A declared tear marks an edge the solver must converge; on
                    // an energy edge that cannot be honoured, so refuse it.
                    throw new FlowsheetException(
                        $"Edge '{edge.Name}' is an energy recycle. Energy tears are unsupported.",
                        NotConvergedReason.EnergyTear);
                }

                // Any other energy edge is never torn.
                candidates.Add(new TearCandidate(
                    tail, head, TearPreference.NeverTear,
                    0, double.PositiveInfinity, edge.Name, false));
                continue;
            }

            // Score the material edge for the selector's tie-breaking.
            TearScore score = ScoreMaterial(session, edge, members);

            candidates.Add(new TearCandidate(
                tail, head, edge.Preference,
                score.Components, score.Flow,
                edge.Name, score.SeedKnown));
        }
        // Links follow all edges, so link i sits at candidate index edges.Length + i. Changing
        // this order breaks the split below.
        for (int i = 0; i < links.Length; i++)
        {
            candidates.Add(new TearCandidate(
                local[links[i].From], local[links[i].To],
                TearPreference.Automatic,
                SetDependencyWeight, double.PositiveInfinity,
                links[i].Key, false));
        }

        // The returned indices refer to the candidate list; the node count bounds the local
        // endpoints.
        IReadOnlyList<int> chosen = options.TearSelector.Select(
            component.Nodes.Length, candidates);

        // Split the chosen indices into material tears and set links; a chosen
        // energy edge is refused.
        var tears = new List<FlowsheetEdge>();
        // This is an ordinal set, so a link chosen twice, or two links with one key, is kept once.
        var links2 = new HashSet<string>(System.StringComparer.Ordinal);
        foreach (int index in chosen)
        {
            // This reverses the layout above: index 7 with 5 edges names link 2.
            if (index >= edges.Length)
            {
                links2.Add(links[index - edges.Length].Key);
                continue;
            }

            FlowsheetEdge edge = edges[index];
            // A NeverTear preference does not stop a selector from returning an energy edge, so
            // the edge is checked again here.
            if (!IsMaterial(compiled, edge))
            {
                throw new FlowsheetException(
                    $"Edge '{edge.Name}' is an energy recycle. Energy tears are unsupported.",
                    NotConvergedReason.EnergyTear);
            }

            tears.Add(edge);
        }
        return new TearPlan(tears, links2);
    }

    /// <summary>True for an edge whose source port is a material port.</summary>
    private static bool IsMaterial(CompiledFlowsheet graph, FlowsheetEdge edge)
        => graph.OutgoingKind[edge.From] == PortKind.Material;

    /// <summary>
    /// Scores a candidate material edge for tie-breaking: how many distinct
    /// component streams it can initially carry and how much total molar flow
    /// it initially carries. A supplied seed wins; otherwise the boundary and
    /// already-initialised upstream inputs of its source unit are accumulated.
    /// An edge with no known stream, or with inconsistent incoming streams,
    /// scores unknown.
    /// </summary>
    private static TearScore ScoreMaterial(
        SolveSession session, FlowsheetEdge edge,
        HashSet<int> inside)
    {
        CompiledFlowsheet graph = session.Compiled;
        // A supplied seed for the edge is its score: the streams the tear will
        // start from, before any pass has run.
        if (session.Guesses.TryGetValue(edge.Name, out MaterialStream? seed))
        {
            return new TearScore(true, NonZero(seed.MolarFlows), seed.TotalMolarFlow);
        }
        // The score describes what the edge's source unit receives, since the edge itself has no
        // stream before the pass.
        IUnitOperation tail = session.Units[graph.Index[edge.From.Unit]];
        double[]? flows = null;
        double total = 0;
        int streams = 0;
        foreach (Port inlet in tail.Inlets)
        {
            if (inlet.Kind != PortKind.Material)
            {
                continue;
            }
            var address = new PortAddress(tail.Name, inlet.Name);
            // An inlet fed from inside the component, or from an edge without
            // a stream yet, leaves the score unknown.
            if (graph.Incoming.TryGetValue(address, out List<FlowsheetEdge>? incoming))
            {
                foreach (FlowsheetEdge incomingEdge in incoming)
                {
                    if (!IsMaterial(graph, incomingEdge))
                    {
                        continue;
                    }
                    // A recycle input is unknown until the pass runs, so any such inlet makes the
                    // whole score unknown.
                    if (inside.Contains(graph.Index[incomingEdge.From.Unit]))
                    {
                        return UnknownScore();
                    }
                    if (!session.State.Material.TryGetValue(incomingEdge, out MaterialStream? stream))
                    {
                        return UnknownScore();
                    }
                    if (!TryAdd(ref flows, stream, ref total))
                    {
                        return UnknownScore();
                    }
                    streams++;
                }
            }
            // Boundary feeds at the same inlet are added alongside any edge streams.
            if (session.MaterialFeeds.TryGetValue(
                    address, out List<MaterialStream>? feeds))
            {
                foreach (MaterialStream stream in feeds)
                {
                    if (!TryAdd(ref flows, stream, ref total))
                    {
                        return UnknownScore();
                    }
                    streams++;
                }
            }
        }
        // This also covers a source unit with no material inlets.
        if (streams == 0 || flows == null)
        {
            return UnknownScore();
        }
        // The component count comes from the summed flows: inputs [1, 0, 2] and [0, 0, 3] sum to
        // [1, 0, 5], scoring 2 components.
        return new TearScore(true, NonZero(flows), total);
    }

    /// <summary>Accumulates one known stream, refusing one of a different width.</summary>
    private static bool TryAdd(
        ref double[]? flows, MaterialStream stream, ref double total)
    {
        // The first stream fixes the width that every later stream must match.
        if (flows == null)
        {
            flows = new double[stream.MolarFlows.Count];
            for (int k = 0; k < flows.Length; k++)
            {
                flows[k] = stream.MolarFlows[k];
            }
            total += stream.TotalMolarFlow;
            return true;
        }
        if (flows.Length != stream.MolarFlows.Count)
        {
            return false;
        }
        for (int k = 0; k < flows.Length; k++)
        {
            flows[k] += stream.MolarFlows[k];
        }
        total += stream.TotalMolarFlow;
        return true;
    }

    /// <summary>The number of strictly positive component flows.</summary>
    private static int NonZero(IReadOnlyList<double> flows)
    {
        int count = 0;
        for (int k = 0; k < flows.Count; k++)
        {
            // Zero, negative and NaN flows are not counted.
            if (flows[k] > 0)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>A material edge whose stream cannot be known before the pass.</summary>
    private static TearScore UnknownScore()
        => new(false, UnknownStreamWeight, double.PositiveInfinity);

    /// <summary>
    /// The first cycle of the component's energy edges alone, named by its
    /// edges and the units it passes, or null when there is none.
    /// </summary>
    private static string? EnergyOnlyCycle(
        CompiledFlowsheet graph, CyclicComponent component)
    {
        var energy = new List<FlowsheetEdge>();
        foreach (FlowsheetEdge edge in component.InternalEdges)
        {
            if (!IsMaterial(graph, edge))
            {
                energy.Add(edge);
            }
        }

        if (energy.Count == 0)
        {
            return null;
        }

        Dictionary<int, int> local = LocalIndex(component.Nodes);
        // This is an adjacency list over local indices; each entry's edge is an index into the
        // energy list, not into the component's edges.
        var outgoing = new List<(int To, int Edge)>[component.Nodes.Length];
        for (int i = 0; i < outgoing.Length; i++)
        {
            outgoing[i] = new List<(int To, int Edge)>();
        }
        for (int i = 0; i < energy.Count; i++)
        {
            FlowsheetEdge edge = energy[i];
            int tail = local[graph.Index[edge.From.Unit]];
            int head = local[graph.Index[edge.To.Unit]];
            outgoing[tail].Add((head, i));
        }

        // Only energy edges are in this graph, so any cycle found contains no material edge.
        List<int>? cycle = FirstCycle(outgoing);
        if (cycle == null)
        {
            return null;
        }

        var edges = new string[cycle.Count];
        var units = new string[cycle.Count + 1];
        for (int i = 0; i < cycle.Count; i++)
        {
            FlowsheetEdge edge = energy[cycle[i]];
            edges[i] = $"'{edge.Name}'";
            units[i] = edge.From.Unit;
        }
        // Every edge's head is the next cycle node, with the last closing
        // onto the first.
        units[units.Length - 1] = energy[cycle[cycle.Count - 1]].To.Unit;
        return string.Join(", ", edges)
            + " (" + string.Join(" -> ", units) + ")";
    }

    /// <summary>
    /// A directed cycle over the component's energy edges, named as its edge
    /// indices in order, or null when the subgraph is acyclic. A back edge to
    /// a grey node closes the cycle.
    /// </summary>
    private static List<int>? FirstCycle(List<(int To, int Edge)>[] outgoing)
    {
        // 0 unseen, 1 in this depth first path (grey), 2 finished.
        var state = new int[outgoing.Length];
        var parentEdge = new int[outgoing.Length];
        var parentNode = new int[outgoing.Length];
        // The value -1 marks a walk root and stops the unwind there.
        System.Array.Fill(parentEdge, -1);

        // One depth first walk per unseen node; the walk closes at a grey node
        // or falls through to the next.
        for (int start = 0; start < outgoing.Length; start++)
        {
            // Nodes finished by an earlier walk lie on no reachable cycle and are not revisited,
            // so every node and edge is walked once.
            if (state[start] != 0)
            {
                continue;
            }

            List<int>? cycle = Walk(start);
            if (cycle != null)
            {
                return cycle;
            }
        }

        return null;

        // Depth first over the energy subgraph; a back edge to a grey node
        // closes a cycle, unwound through the recorded parents.
        List<int>? Walk(int node)
        {
            // Recursion depth grows with the longest path walked, at most the component's node
            // count.
            state[node] = 1;
            foreach ((int head, int edge) in outgoing[node])
            {
                if (state[head] == 1)
                {
                    // Back to a grey node: close the cycle through the
                    // recorded parents, beginning with the closing edge.
                    var back = new List<int> { edge };
                    int current = node;
                    // The closing edge's head is grey, hence on the current path, so following
                    // parents from node reaches it. A self-loop stops at once with one edge.
                    while (current != head && parentEdge[current] >= 0)
                    {
                        back.Add(parentEdge[current]);
                        current = parentNode[current];
                    }
                    // Once reversed, the edges run in walk order from the grey head back round to
                    // it, with the closing edge last.
                    back.Reverse();
                    return back;
                }

                if (state[head] == 0)
                {
                    parentNode[head] = node;
                    parentEdge[head] = edge;
                    List<int>? cycle = Walk(head);
                    if (cycle != null)
                    {
                        return cycle;
                    }
                }
            }

            state[node] = 2;
            return null;
        }
    }

    /// <summary>The local coordinate of every member of one component.</summary>
    private static Dictionary<int, int> LocalIndex(int[] component)
    {
        var local = new Dictionary<int, int>(component.Length);
        for (int i = 0; i < component.Length; i++)
        {
            local[component[i]] = i;
        }
        return local;
    }
}
