namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Picks the tear set by brute force, which is what makes the count minimal, and breaks ties in that
/// count by most seeded tears, then smallest component count, then least flow, then key.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why subsets, not cycles.</b> A tear set only has to leave the graph acyclic, and one tear can
/// break several cycles at once. Finding the smallest such set is finding a minimum <i>feedback
/// arc set</i>, which is NP-hard and has no known polynomial algorithm, so the answer comes from
/// searching subsets in order of size, smallest first.
/// </para>
/// <para>
/// <b>Bounds.</b> Edges marked tear are always torn and edges marked never-tear never are. The
/// remaining eligible edges are searched exhaustively when there are at most twenty of them. Past
/// that, edges are taken greedily, the one in the most enumerated cycles first, and the run fails with
/// <see cref="NotConvergedReason.NoTearSet"/> when no eligible edge is left to break a cycle.
/// </para>
/// <para>
/// A cycle the cuts do not break fails loudly rather than iterating a system the run has not observed
/// converging.
/// </para>
/// </remarks>
public sealed class MinimumTearSelector : ITearSelector
{
    /// <summary>Largest pool of eligible edges searched exhaustively; past it the greedy fallback runs.</summary>
    public const int MaxEligibleEdges = 20;

    /// <summary>Ceiling on the enumeration, so a dense small flowsheet cannot stall the run.</summary>
    private const int MaxEnumeratedCycles = 4096;

    /// <inheritdoc />
    public IReadOnlyList<int> Select(int nodeCount, IReadOnlyList<TearCandidate> edges)
    {
        if (nodeCount < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(nodeCount), nodeCount, "A node count cannot be negative.");
        }

        ArgumentNullException.ThrowIfNull(edges);
        // With no nodes there is nothing to cut. The edges are not inspected in this case, so
        // their node numbers go unchecked.
        if (nodeCount == 0)
        {
            return [];
        }

        List<int> must = [];
        List<int> eligible = [];
        for (int index = 0; index < edges.Count; index++)
        {
            TearCandidate edge = edges[index] ?? throw new ArgumentException("A tear candidate is null.", nameof(edges));
            // Nodes are numbered 0..nodeCount-1, and the adjacency arrays below are indexed by
            // From.
            if (edge.From >= nodeCount || edge.To >= nodeCount)
            {
                throw new ArgumentOutOfRangeException(nameof(edges), $"Edge '{edge.Key}' names a node outside 0..{nodeCount - 1}.");
            }

            // Never-tear edges go into neither list. Any preference other than NeverTear or Tear
            // counts as eligible.
            switch (edge.Preference)
            {
                case TearPreference.NeverTear:
                    break;
                case TearPreference.Tear:
                    must.Add(index);
                    break;
                default:
                    eligible.Add(index);
                    break;
            }
        }

        // Tearing every edge not marked never-tear is the largest tear set possible. If even that
        // leaves a cycle, no subset can break it, so the search is skipped and the run fails here.
        if (!Acyclic(nodeCount, edges, AllBut(edges, TearPreference.NeverTear)))
        {
            throw new FlowsheetException(
                "Every cycle still has an edge marked never-tear, so no tear set exists.",
                NotConvergedReason.NoTearSet,
                innerException: null);
        }

        List<int> chosen;
        // Exhaustive search tries up to 2^n subsets, which is about a million at n = 20.
        if (eligible.Count > MaxEligibleEdges)
        {
            chosen = Heuristic(nodeCount, edges, must, eligible);
        }
        else
        {
            List<int>? exact = null;
            List<int> current = [];
            // Tests the current subset together with the forced tears. It copies the subset
            // because Combinations keeps changing the same list afterwards.
            void Consider()
            {
                if (!Acyclic(nodeCount, edges, Torn(must, current)))
                {
                    return;
                }

                if (exact is null || Better(edges, current, exact))
                {
                    exact = [.. current];
                }
            }

            // The empty subset comes first, because the forced tears alone may already open every
            // loop.
            Consider();
            // Sizes go up one at a time, and the loop stops after the first size that yields any
            // acyclic subset. That size is therefore minimal. Every subset of that size is still
            // tried, so Better settles ties among them.
            for (int count = 1; count <= eligible.Count && exact is null; count++)
            {
                Combinations(eligible, count, 0, current, Consider);
            }

            chosen = exact ?? throw new FlowsheetException(
                "No tear set breaks every cycle.",
                NotConvergedReason.NoTearSet,
                innerException: null);
        }

        List<int> result = [.. must, .. chosen];
        // Sorting by ordinal key makes the order independent of the input order and of which
        // branch chose the tears.
        result.Sort((a, b) => string.CompareOrdinal(edges[a].Key, edges[b].Key));
        return result;
    }

    /// <summary>Greedy fallback past <see cref="MaxEligibleEdges"/>.</summary>
    private static List<int> Heuristic(
        int nodeCount,
        IReadOnlyList<TearCandidate> edges,
        List<int> must,
        List<int> eligible)
    {
        // Forced tears start out torn. Each round moves one edge out of remaining, so the loop
        // runs at most eligible.Count rounds.
        HashSet<int> torn = new(must);
        HashSet<int> remaining = new(eligible);
        List<int> chosen = [];

        while (!Acyclic(nodeCount, edges, [.. torn]))
        {
            // The counts stop at MaxEnumeratedCycles, so they can miss cycles. An eligible edge
            // can therefore show zero even though it lies on a cycle.
            int[] counts = CountCycles(nodeCount, edges, torn);
            int pick = Best(edges, remaining, counts, null);
            // No remaining edge is on a counted cycle, for example because the cap cut the count
            // short. Pick from the edges of one concrete cycle instead.
            if (pick < 0)
            {
                List<int>? one = OneCycle(nodeCount, edges, torn);
                pick = Best(edges, remaining, null, one);
            }

            if (pick < 0)
            {
                throw new FlowsheetException(
                    "Every cycle still has an edge marked never-tear, so no tear set exists.",
                    NotConvergedReason.NoTearSet,
                    innerException: null);
            }

            chosen.Add(pick);
            remaining.Remove(pick);
            torn.Add(pick);
        }

        return chosen;
    }

    /// <summary>
    /// The best remaining candidate: in the most cycles, then seeded, then smallest component count,
    /// then least flow, then by key. When no remaining candidate lies on a counted cycle, it is called
    /// with one cycle left after the tears and picks among that cycle's edges.
    /// </summary>
    private static int Best(
        IReadOnlyList<TearCandidate> edges,
        HashSet<int> remaining,
        int[]? counts,
        List<int>? cycle)
    {
        HashSet<int>? onCycle = cycle is null ? null : new HashSet<int>(cycle);
        int best = -1;
        foreach (int candidate in remaining)
        {
            // An edge on no counted cycle would break nothing that was counted, so it is passed
            // over.
            if (counts is not null && counts[candidate] == 0)
            {
                continue;
            }

            if (onCycle is not null && !onCycle.Contains(candidate))
            {
                continue;
            }

            if (best < 0 || Prefer(edges, counts, candidate, best))
            {
                best = candidate;
            }
        }

        return best;
    }

    private static bool Prefer(IReadOnlyList<TearCandidate> edges, int[]? counts, int candidate, int incumbent)
    {
        // Cycle counts take part only in count mode. In cycle mode the comparison starts at the
        // seeded flag.
        if (counts is not null && counts[candidate] != counts[incumbent])
        {
            return counts[candidate] > counts[incumbent];
        }

        TearCandidate a = edges[candidate];
        TearCandidate b = edges[incumbent];
        if (a.SeedKnown != b.SeedKnown)
        {
            return a.SeedKnown;
        }

        if (a.ComponentCount != b.ComponentCount)
        {
            return a.ComponentCount < b.ComponentCount;
        }

        // double.CompareTo orders NaN below every number, so a NaN flow wins this step.
        int flow = a.Flow.CompareTo(b.Flow);
        if (flow != 0)
        {
            return flow < 0;
        }

        // The key is the last tie-break. It makes the pick independent of the HashSet's
        // enumeration order whenever keys differ.
        return string.CompareOrdinal(a.Key, b.Key) < 0;
    }

    /// <summary>Depth-first subset enumeration in size order.</summary>
    private static void Combinations(
        List<int> eligible,
        int left,
        int start,
        List<int> chosen,
        Action consider)
    {
        if (left == 0)
        {
            consider();
            return;
        }

        // The upper bound leaves enough items for the picks still to come. With 5 eligible edges
        // and 2 picks left, index runs 0..3. Each subset is produced once, in index order.
        for (int index = start; index <= eligible.Count - left; index++)
        {
            chosen.Add(eligible[index]);
            Combinations(eligible, left - 1, index + 1, chosen, consider);
            // Undoes this pick so the caller's list is as it was before its next index.
            chosen.RemoveAt(chosen.Count - 1);
        }
    }

    /// <summary>Most seeded, then smallest total component count, then least flow, then keys lowest.</summary>
    private static bool Better(IReadOnlyList<TearCandidate> edges, List<int> candidate, List<int> incumbent)
    {
        int candidateSeeded = 0;
        int incumbentSeeded = 0;
        int candidateDownstream = 0;
        int incumbentDownstream = 0;
        double candidateFlow = 0d;
        double incumbentFlow = 0d;
        foreach (int index in candidate)
        {
            TearCandidate edge = edges[index];
            candidateSeeded += edge.SeedKnown ? 1 : 0;
            candidateDownstream += edge.ComponentCount;
            candidateFlow += edge.Flow;
        }

        foreach (int index in incumbent)
        {
            TearCandidate edge = edges[index];
            incumbentSeeded += edge.SeedKnown ? 1 : 0;
            incumbentDownstream += edge.ComponentCount;
            incumbentFlow += edge.Flow;
        }

        // Totals are compared over the whole set. A set with 2 seeded tears beats one with 1,
        // whatever their component counts.
        if (candidateSeeded != incumbentSeeded)
        {
            return candidateSeeded > incumbentSeeded;
        }

        if (candidateDownstream != incumbentDownstream)
        {
            return candidateDownstream < incumbentDownstream;
        }

        int flow = candidateFlow.CompareTo(incumbentFlow);
        if (flow != 0)
        {
            return flow < 0;
        }

        // Keys are sorted before joining, so the comparison does not depend on the order the
        // indexes were added.
        return string.CompareOrdinal(KeyOf(edges, candidate), KeyOf(edges, incumbent)) < 0;
    }

    private static string KeyOf(IReadOnlyList<TearCandidate> edges, List<int> indexes)
    {
        string[] keys = new string[indexes.Count];
        for (int i = 0; i < keys.Length; i++)
        {
            keys[i] = edges[indexes[i]].Key;
        }

        Array.Sort(keys, StringComparer.Ordinal);
        return string.Join("\n", keys);
    }

    private static List<int> AllBut(IReadOnlyList<TearCandidate> edges, TearPreference keep)
    {
        List<int> result = [];
        for (int index = 0; index < edges.Count; index++)
        {
            if (edges[index].Preference != keep)
            {
                result.Add(index);
            }
        }

        return result;
    }

    private static List<int> Torn(List<int> must, List<int> extra)
    {
        List<int> result = new(must.Count + extra.Count);
        result.AddRange(must);
        result.AddRange(extra);
        return result;
    }

    /// <summary>
    /// Counts, for every edge, the elementary cycles through it once every edge in <paramref name="torn"/>
    /// is removed. Bounded, because the greedy fallback runs past the eligible cap.
    /// </summary>
    private static int[] CountCycles(int nodeCount, IReadOnlyList<TearCandidate> edges, HashSet<int> torn)
    {
        // Each pair keeps its edge index, so parallel edges between the same nodes count as
        // separate cycles.
        List<(int, int)>[] outgoing = Outgoing(nodeCount, edges, torn);
        int[] counts = new int[edges.Count];
        int found = 0;
        bool[] onPath = new bool[nodeCount];
        List<int> path = [];

        void Walk(int start, int node)
        {
            // The cap is checked both on entry and inside the loop, so enumeration stops as soon
            // as it is reached. The counts then cover only the cycles found so far.
            if (found >= MaxEnumeratedCycles)
            {
                return;
            }

            foreach ((int next, int via) in outgoing[node])
            {
                if (found >= MaxEnumeratedCycles)
                {
                    return;
                }

                // Closing back at start counts the closing edge and every edge on the path. A
                // self-loop closes on the first step with an empty path.
                if (next == start)
                {
                    counts[via]++;
                    foreach (int edge in path)
                    {
                        counts[edge]++;
                    }

                    found++;
                }
                else if (next >= start && !onPath[next])
                {
                    onPath[next] = true;
                    path.Add(via);
                    Walk(start, next);
                    path.RemoveAt(path.Count - 1);
                    onPath[next] = false;
                }
            }
        }

        for (int start = 0; start < nodeCount && found < MaxEnumeratedCycles; start++)
        {
            Walk(start, start);
        }

        return counts;
    }

    /// <summary>One cycle left after the tears, or <c>null</c> when the graph is acyclic.</summary>
    private static List<int>? OneCycle(int nodeCount, IReadOnlyList<TearCandidate> edges, HashSet<int> torn)
    {
        List<(int, int)>[] outgoing = Outgoing(nodeCount, edges, torn);
        int[] state = new int[nodeCount];
        int[] parentEdge = new int[nodeCount];
        int[] parentNode = new int[nodeCount];
        Array.Fill(parentEdge, -1);

        List<int>? Visit(int node)
        {
            state[node] = 1;
            foreach ((int next, int via) in outgoing[node])
            {
                // The state values mean 0 unvisited, 1 on the current path and 2 finished.
                // Reaching a node still on the path closes a cycle.
                if (state[next] == 1)
                {
                    List<int> cycle = [via];
                    // Walks parent edges from node back up to next. The parentEdge test stops at a
                    // search root, and a self-loop yields just [via].
                    for (int cursor = node; cursor != next && parentEdge[cursor] >= 0; cursor = parentNode[cursor])
                    {
                        cycle.Add(parentEdge[cursor]);
                    }

                    return cycle;
                }

                if (state[next] == 0)
                {
                    parentNode[next] = node;
                    parentEdge[next] = via;
                    List<int>? deeper = Visit(next);
                    if (deeper is not null)
                    {
                        return deeper;
                    }
                }
            }

            state[node] = 2;
            return null;
        }

        for (int node = 0; node < nodeCount; node++)
        {
            if (state[node] == 0)
            {
                List<int>? cycle = Visit(node);
                if (cycle is not null)
                {
                    return cycle;
                }
            }
        }

        return null;
    }

    private static List<(int To, int Edge)>[] Outgoing(int nodeCount, IReadOnlyList<TearCandidate> edges, HashSet<int> torn)
    {
        List<(int, int)>[] result = new List<(int, int)>[nodeCount];
        for (int index = 0; index < result.Length; index++)
        {
            result[index] = [];
        }

        for (int index = 0; index < edges.Count; index++)
        {
            if (torn.Contains(index))
            {
                continue;
            }

            result[edges[index].From].Add((edges[index].To, index));
        }

        return result;
    }

    private static bool Acyclic(int nodeCount, IReadOnlyList<TearCandidate> edges, List<int> tornIndexes)
    {
        HashSet<int> torn = new(tornIndexes);
        List<int>[] successors = new List<int>[nodeCount];
        for (int index = 0; index < successors.Length; index++)
        {
            successors[index] = [];
        }

        for (int index = 0; index < edges.Count; index++)
        {
            if (torn.Contains(index))
            {
                continue;
            }

            successors[edges[index].From].Add(edges[index].To);
        }

        int[] state = new int[nodeCount];
        // The recursion can go as deep as nodeCount.
        bool Visit(int node)
        {
            state[node] = 1;
            foreach (int next in successors[node])
            {
                // A successor still on the current path is a back edge, and a back edge means a
                // cycle.
                if (state[next] == 1)
                {
                    return false;
                }

                if (state[next] == 0 && !Visit(next))
                {
                    return false;
                }
            }

            state[node] = 2;
            return true;
        }

        for (int node = 0; node < nodeCount; node++)
        {
            if (state[node] == 0 && !Visit(node))
            {
                return false;
            }
        }

        return true;
    }
}
