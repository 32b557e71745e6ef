/*
 * Orders flowsheet units, given as integer indices with successor lists, for sequential solving.
 * Components finds strongly connected components with Tarjan's search, sorts each component's
 * units ascending, and passes them to a Kahn ordering of the condensed graph that breaks ties by
 * each component's smallest unit. ComponentLevels groups such components into dependency levels,
 * and Levels does the same for single nodes within a chosen subset and edge list. Both throw
 * FlowsheetException with TearsDidNotOpen when ordering cannot place everything.
 */
namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Orders a directed cyclic graph.
/// </summary>
/// <remarks>
/// Strongly connected components are found and ordered topologically; among
/// ready components, the one holding the earliest original unit comes first.
/// </remarks>
internal static class GraphOrder
{
    /// <summary>
    /// successors must have count entries, each listing targets in 0..count-1. Each returned
    /// component is sorted ascending, so its element 0 is its smallest unit, which the tie-break in
    /// Topological relies on.
    /// </summary>
    internal static List<int[]> Components(
        int count,
        List<int>[] successors)
    {
        // index is the DFS discovery order and low the smallest index reachable through nodes
        // still on the stack; a node is a component root when the two are equal.
        var index = new int[count];
        var low = new int[count];
        var onStack = new bool[count];
        var seen = new bool[count];
        var stack = new Stack<int>();
        var next = 0;
        var components = new List<int[]>();

        void Strong(int node)
        {
            seen[node] = true;
            index[node] = low[node] = next++;
            stack.Push(node);
            onStack[node] = true;

            foreach (var child in successors[node])
            {
                if (!seen[child])
                {
                    Strong(child);
                    // After the child returns, its low may point at an ancestor still on the
                    // stack, which places this node in the same cycle.
                    low[node] = Math.Min(low[node], low[child]);
                }
                else if (onStack[child])
                {
                    // A visited node still on the stack belongs to the current component; visited
                    // nodes already popped belong to finished components and are ignored.
                    low[node] = Math.Min(low[node], index[child]);
                }
            }

            // Not a root: the node stays on the stack and is popped later together with its root.
            if (low[node] != index[node])
            {
                return;
            }

            var component = new List<int>();
            int item;
            // Pops down to and including the root; everything above the root on the stack forms
            // its component.
            do
            {
                item = stack.Pop();
                onStack[item] = false;
                component.Add(item);
            } while (item != node);

            component.Sort();
            components.Add(component.ToArray());
        }

        // Starting from each unvisited unit in index order covers disconnected parts. Tarjan emits
        // components in reverse topological order, which Topological re-sorts.
        for (var unit = 0; unit < count; unit++)
        {
            if (!seen[unit])
            {
                Strong(unit);
            }
        }

        // Among ready components, choose the component containing the
        // earliest original unit.
        return Topological(count, successors, components);
    }

    /// <summary>
    /// Only edges with both ends in nodes count. Each level holds every node whose counted in-edges
    /// all come from earlier levels, in ascending order. Example: nodes 0, 1, 2 with edges (0,2)
    /// and (1,2) give levels [0, 1] then [2]. Nodes on a cycle never reach zero remaining, so
    /// placed falls short and the exception is thrown.
    /// </summary>
    internal static List<int[]> Levels(
        IReadOnlyList<int> nodes,
        IReadOnlyList<(int From, int To)> edges)
    {
        var active = new HashSet<int>();
        var remaining = new Dictionary<int, int>();
        var children = new Dictionary<int, List<int>>();

        foreach (var node in nodes)
        {
            active.Add(node);
            remaining[node] = 0;
            children[node] = new List<int>();
        }

        // A repeated edge lists its child twice and counts twice, and both are taken off when the
        // parent is placed, so it does not hold the child back.
        foreach (var (from, to) in edges)
        {
            if (active.Contains(from) && active.Contains(to))
            {
                children[from].Add(to);
                remaining[to]++;
            }
        }

        var ready = new SortedSet<int>();
        foreach (var node in nodes)
        {
            if (remaining[node] == 0)
            {
                ready.Add(node);
            }
        }

        var levels = new List<int[]>();
        var placed = 0;
        while (ready.Count > 0)
        {
            // The level is copied and the set cleared before children are released, so nodes freed
            // now wait for the next level.
            var level = new int[ready.Count];
            ready.CopyTo(level);
            ready.Clear();
            levels.Add(level);
            placed += level.Length;

            foreach (var node in level)
            {
                foreach (var child in children[node])
                {
                    if (--remaining[child] == 0)
                    {
                        ready.Add(child);
                    }
                }
            }
        }

        if (placed != nodes.Count)
        {
            throw new FlowsheetException(
                "The tear set left a cycle.",
                NotConvergedReason.TearsDidNotOpen);
        }

        return levels;
    }

    /// <summary>
    /// Kahn's algorithm on the condensation. Ready components are ordered by (smallest unit,
    /// component id). Example: with {3, 5} and {1, 4} both ready, {1, 4} leaves first.
    /// </summary>
    private static List<int[]> Topological(
        int count,
        List<int>[] successors,
        List<int[]> components)
    {
        // Maps each unit to its component id; every unit must appear in exactly one component,
        // since an unlisted unit keeps id 0.
        var component = new int[count];
        for (var id = 0; id < components.Count; id++)
        {
            foreach (var unit in components[id])
            {
                component[unit] = id;
            }
        }

        var remaining = new int[components.Count];
        var children = new List<int>[components.Count];
        for (var id = 0; id < children.Length; id++)
        {
            children[id] = new List<int>();
        }

        // seen keeps one condensed edge per component pair, so remaining counts distinct
        // predecessor components rather than unit edges.
        var seen = new HashSet<(int From, int To)>();
        for (var from = 0; from < count; from++)
        {
            foreach (var to in successors[from])
            {
                var from2 = component[from];
                var to2 = component[to];
                if (from2 != to2 && seen.Add((from2, to2)))
                {
                    children[from2].Add(to2);
                    remaining[to2]++;
                }
            }
        }

        // Ready components leave in order of their earliest unit.
        var ready = new SortedSet<(int Position, int Index)>();
        for (var id = 0; id < components.Count; id++)
        {
            if (remaining[id] == 0)
            {
                ready.Add((components[id][0], id));
            }
        }

        var ordered = new List<int[]>(components.Count);
        while (ready.Count > 0)
        {
            // Only the minimum leaves each round, so a newly freed component with a lower smallest
            // unit can leave before others already waiting.
            var (_, id) = ready.Min;
            ready.Remove(ready.Min);
            ordered.Add(components[id]);

            foreach (var child in children[id])
            {
                if (--remaining[child] == 0)
                {
                    ready.Add((components[child][0], child));
                }
            }
        }

        if (ordered.Count != components.Count)
        {
            throw new FlowsheetException(
                "The condensed flowsheet is not a partial order.",
                NotConvergedReason.TearsDidNotOpen);
        }

        return ordered;
    }

    /// <summary>
    /// Orders components into depth levels.
    /// </summary>
    /// <remarks>
    /// A component's depth is one more than the deepest component feeding it
    /// (zero for components with no external feed). Every component within a
    /// level depends only on components in earlier levels, so a level's
    /// components have no condensation edge between them. The result is
    /// deterministic.
    /// </remarks>
    internal static List<int[][]> ComponentLevels(
        int count,
        List<int>[] successors,
        List<int[]> components)
    {
        // Component of each unit, and the condensed successors between the
        // components; edges inside a component are skipped.
        var component = new int[count];
        for (var id = 0; id < components.Count; id++)
        {
            foreach (var unit in components[id])
            {
                component[unit] = id;
            }
        }

        var remaining = new int[components.Count];
        var children = new List<int>[components.Count];
        for (var id = 0; id < children.Length; id++)
        {
            children[id] = new List<int>();
        }

        // As in Topological, several unit edges between the same two components add one to
        // remaining.
        var seen = new HashSet<(int From, int To)>();
        for (var from = 0; from < count; from++)
        {
            foreach (var to in successors[from])
            {
                var writer = component[from];
                var reader = component[to];
                if (writer != reader && seen.Add((writer, reader)))
                {
                    children[writer].Add(reader);
                    remaining[reader]++;
                }
            }
        }

        // Kahn frontiers: each level is every component ready at once.
        var ready = new SortedSet<(int Position, int Index)>();
        // The tie-break uses components[id][0] as the smallest unit, so each array must be
        // nonempty and sorted ascending, as Components produces them.
        for (var id = 0; id < components.Count; id++)
        {
            if (remaining[id] == 0)
            {
                ready.Add((components[id][0], id));
            }
        }

        var levels = new List<int[][]>();
        var placed = 0;
        while (ready.Count > 0)
        {
            var ids = new (int Position, int Index)[ready.Count];
            ready.CopyTo(ids);
            ready.Clear();

            // ids is a snapshot, so components freed while this level is built go to the next one.
            // Example: with A feeding B and C, and B feeding C, the levels are [A], [B], [C],
            // because C still waits on B after A's level.
            var level = new int[ids.Length][];
            for (var i = 0; i < ids.Length; i++)
            {
                level[i] = components[ids[i].Index];

                foreach (var child in children[ids[i].Index])
                {
                    if (--remaining[child] == 0)
                    {
                        ready.Add((components[child][0], child));
                    }
                }
            }

            levels.Add(level);
            placed += level.Length;
        }

        // The condensation must always be a partial order.
        if (placed != components.Count)
        {
            throw new FlowsheetException(
                "The condensed flowsheet is not a partial order.",
                NotConvergedReason.TearsDidNotOpen);
        }

        return levels;
    }
}
