using Mimebex.Engineering.Process.Specs;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>The solve-time state of one compiled flowsheet run.</summary>
/// <remarks>
/// Every field here is per-run, and the unit operations, tear guesses, and feeds the
/// caller assembled are only read, so one run's state dies with it.
/// </remarks>
internal sealed class SolveSession
{
    internal SweepState State { get; } = new();

    internal Dictionary<string, double> SetMemory { get; } = new(StringComparer.Ordinal);

    // One gate for the whole run.
    internal object Gate { get; } = new();

    internal Dictionary<string, PortFlashCache> Caches { get; } = new(StringComparer.Ordinal);
    internal Dictionary<string, SkipMemo> Previous { get; } = new(StringComparer.Ordinal);
    internal Dictionary<PortAddress, List<MaterialStream>> MaterialFeeds { get; } = new();
    internal Dictionary<PortAddress, List<EnergyStream>> EnergyFeeds { get; } = new();
    internal Dictionary<string, MaterialStream> Guesses { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// One flash cache is created per compiled unit name before any sweep, so every unit finds its
    /// cache. Edge and product order start from the compiled order.
    /// </summary>
    private SolveSession(CompiledFlowsheet compiled, IUnitOperation[] units, SolveCarry? carry)
    {
        Compiled = compiled;
        Units = units;
        Carry = carry;
        foreach (var name in compiled.UnitNames)
        {
            Caches[name] = new PortFlashCache();
        }
        State.EdgeOrder.AddRange(compiled.Edges);
        State.ProductOrder.AddRange(compiled.ProductOrder);
    }

    // ---------------------------------------------------------------
    // Compiled inputs, never copied: a session only reads them.
    // ---------------------------------------------------------------

    internal CompiledFlowsheet Compiled { get; }
    internal IUnitOperation[] Units { get; }
    internal SolveCarry? Carry { get; }

    internal static SolveSession Open(Flowsheet flowsheet)
        => Open(flowsheet, carry: null);

    internal static SolveSession Open(Flowsheet flowsheet, SolveCarry? carry)
    {
        // Compiled on every Open, so each run gets its own compiled graph.
        var compiled = flowsheet.Compile();
        var units = new IUnitOperation[compiled.UnitNames.Length];
        // Looked up by registered name rather than trusted positionally, so a
        // reference that cannot be joined to an operation is caught here and not
        // mid-sweep through an index that points at the wrong one.
        foreach (var unit in flowsheet.Units)
        {
            if (!compiled.Index.TryGetValue(unit.Name, out var index))
            {
                throw new FlowsheetException(
                    $"There is no unit '{unit.Name}'.", NotConvergedReason.NotSolved);
            }
            units[index] = unit;
        }
        // Fills in the other direction: a compiled name with no operation leaves a null slot, and
        // that is refused before any sweep can reach it.
        for (var i = 0; i < units.Length; i++)
        {
            if (units[i] == null)
            {
                throw new FlowsheetException(
                    $"Unit '{compiled.UnitNames[i]}' is not on the flowsheet.",
                    NotConvergedReason.NotSolved);
            }
        }

        var session = new SolveSession(compiled, units, carry);
        foreach (var feed in flowsheet.MaterialFeeds)
        {
            // Feeds are grouped per port, and a port's list is created by its first feed.
            if (!session.MaterialFeeds.TryGetValue(feed.Port, out var shared))
            {
                shared = new List<MaterialStream>();
                session.MaterialFeeds[feed.Port] = shared;
            }
            shared.Add(feed.Stream);
        }
        foreach (var shared in session.MaterialFeeds.Values)
        {
            // Two simultaneous feeds are different states, not different names, so the name
            // alone cannot say which comes first. The state can: ascending on the values that
            // decide a flash here, so two shuffled lists feed a mixer the same way.
            shared.Sort(StreamOrder.CompareMaterial);
        }
        foreach (var feed in flowsheet.EnergyFeeds)
        {
            if (!session.EnergyFeeds.TryGetValue(feed.Port, out var shared))
            {
                shared = new List<EnergyStream>();
                session.EnergyFeeds[feed.Port] = shared;
            }
            shared.Add(feed.Stream);
        }
        foreach (var shared in session.EnergyFeeds.Values)
        {
            // Energy feeds are ordered by kind, then power, for the same reason as material feeds.
            // Two feeds equal on both compare as equal, so the sort does not decide their order.
            shared.Sort((left, right) =>
            {
                var result = left.Kind.CompareTo(right.Kind);
                return result != 0 ? result : left.Power.CompareTo(right.Power);
            });
        }
        foreach (var guess in flowsheet.TearGuesses)
        {
            // A later guess for the same edge overwrites an earlier one.
            session.Guesses[guess.Edge] = guess.Stream;
        }
        return session;
    }
}
