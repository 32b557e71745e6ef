namespace Mimebex.Engineering.Process.Flowsheet;

using Mimebex.Engineering.Process.Specs;
using Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Runs a flowsheet's units once, in scheduled order, over a sweep's state.
///
/// A unit reads the streams at its inlets from the state, runs, and writes its outlets
/// back; an incoming edge that no upstream unit has fed is a bug in the sweep and says
/// so rather than reading as an empty feed.
///
/// <para>The serial and the parallel runs share one evaluation path, so there are not
/// two handshakes to keep in agreement.</para>
/// </summary>
internal static partial class UnitSweep
    {
    /// <summary>
    /// Reads flash warm starts from the unit's previous cache and writes new ones to a
    /// separate cache.
    /// </summary>
    private sealed class SweepCache : IFlashWarmStartCache
        {
        /// <summary>
        /// Reads come only from the previous cache and writes go only to the new one. A run never
        /// reads back a guess it wrote itself.
        /// </summary>
        private PortFlashCache? previous;
        private PortFlashCache? written;

        public SweepCache(PortFlashCache? previous, PortFlashCache written)
            {
            this.previous = previous;
            this.written = written;
            }

        public bool TryGet(string port, out FlashGuess guess) => this.previous!.TryGet(port, out guess);

        public void Set(string port, FlashGuess guess) => this.written!.Set(port, guess);
        }

    /// <summary>
    /// One unit outlet, described without touching the state. <see cref="Commit"/>
    /// puts it into the state's dictionaries.
    /// </summary>
    private readonly record struct PendingPort(
        FlowsheetEdge? Edge,
        PortAddress Address,
        bool Product,
        bool Energy,
        MaterialStream? Material,
        EnergyStream? EnergyStream);

    /// <summary>
    /// Runs the units level by level, each once. Returns <c>null</c> when every unit
    /// solved, or the outcome of the first unit that did not.
    /// </summary>
    internal static SolveOutcome? Sweep(
        SolveSession session,
        SolveOptions options,
        SweepState state,
        int[] component,
        IReadOnlyList<FlowsheetEdge> tears,
        IReadOnlyCollection<string> tornSetLinks,
        int[][] levels,
        bool allowSkip,
        bool allowCarry = false)
        {
        // The torn sets are replaced on every sweep, not merged with the last sweep's sets.
        state.TornStreams = new HashSet<FlowsheetEdge>(tears);
        // Link names compare ordinally, so case and culture matter.
        state.TornLinks = new HashSet<string>(tornSetLinks, StringComparer.Ordinal);

        state.SetShift = 0;

        // The component's units count as stale until this sweep solves them again.
        foreach (var index in component)
            {
            // These units are removed before any level runs. If the sweep stops partway, the units
            // it did not reach stay out of Fresh.
            state.Fresh.Remove(session.Units[index].Name);
            }

        foreach (var level in levels)
            {
            // A level runs in parallel only when parallelism is above 1 and the level holds
            // several units. The first failing outcome ends the sweep, and later levels do not
            // run.
            if (options.Parallelism > 1 && level.Length > 1)
                {
                var parallel = RunParallel(session, options, state, level, allowSkip, allowCarry);
                if (parallel is not null)
                    {
                    return parallel;
                    }
                }
            else
                {
                foreach (var index in level)
                    {
                    var serial = RunOne(session, options, state, session.Units[index], allowSkip, allowCarry);
                    if (serial is not null)
                        {
                        return serial;
                        }
                    }
                }
            }

        return null;
        }

    #region Serial levels

    /// <summary>
    /// Solves one unit on the calling thread: evaluates, then commits. An exception
    /// becomes a failed outcome naming the unit; cancellation is rethrown.
    /// </summary>
    private static SolveOutcome? RunOne(
        SolveSession session,
        SolveOptions options,
        SweepState state,
        IUnitOperation unit,
        bool allowSkip,
        bool allowCarry)
        {
        try
            {
            (var result, var skipped) = Evaluate(session, options, state, unit, allowSkip, allowCarry);
            Commit(session, state, unit, result, skipped);
            return null;
            }
        catch (OperationCanceledException)
            {
            // Cancellation is rethrown so it is never reported as a unit failure.
            throw;
            }
        catch (Exception ex)
            {
            // Any other exception becomes a Failed outcome naming the unit. That includes a
            // FlowsheetException from a bad port or a missing edge stream.
            return new SolveOutcome(SolveStatus.Failed, null, unit.Name, ex);
            }
        }

    #endregion

    #region One unit

    /// <summary>
    /// Produces one unit's result without moving solve state. It may read predecessor states and other units'
    /// skip memos, which remain frozen until the caller commits.
    /// </summary>
    private static (UnitResult Result, bool Skipped) Evaluate(
        SolveSession session,
        SolveOptions options,
        SweepState state,
        IUnitOperation unit,
        bool allowSkip,
        bool allowCarry)
        {
        // The check comes before any work, so a cancelled sweep starts no further unit.
        options.Cancellation.ThrowIfCancellationRequested();

        // What runs below is the object returned here, not the unit itself.
        var run = SetBinding.Apply(session, options, state, unit);
        var inputs = Inputs(session, unit);

        // A unit whose inputs match its last pass returns that result rather than solving
        // the same problem again.
        if (allowSkip
            && !SetBinding.Targeted(session, unit.Name)
            && session.Previous.TryGetValue(unit.Name, out var memo)
            && memo.Result is not null
            && SkipMemo.Same(memo.Inputs, inputs, options))
            {
            // The memo's result is flagged as skipped, so Commit does not overwrite the memo with
            // the same result.
            return (memo.Result, true);
            }

        // Carry reuse answers a later solve whose inputs match a previous run's.
        if (allowCarry && !SetBinding.Targeted(session, unit.Name))
            {
            var carry = session.Carry;
            if (carry is not null && carry.TryReuse(unit.Name, unit, inputs, out var carried))
                {
                return (carried, true);
                }
            }

        // Guesses the run writes go to a fresh cache and are copied into the unit's own
        // cache once it has run.
        var written = new PortFlashCache();
        var result = run.Run(
            inputs,
            new UnitContext
                {
                Cancellation = options.Cancellation,
                WarmStart = new SweepCache(session.Caches[unit.Name], written),
                });
        // The copy happens only after Run returns. If Run throws, the unit's cache keeps its
        // earlier guesses.
        written.CopyTo(session.Caches[unit.Name]);
        // Only a unit that actually ran is recorded, never a skipped or carried result.
        session.Carry?.Record(unit.Name, unit, inputs, result);

        return (result, false);
        }

    /// <summary>
    /// Writes a unit's outlets into the state, records its skip memo when it ran, and
    /// marks it solved and fresh.
    /// </summary>
    private static void Commit(SolveSession session, SweepState state, IUnitOperation unit, UnitResult result, bool skipped)
        {
        // Every port is described before anything is written. A bad port therefore throws while
        // the state is still untouched.
        var pending = PendingPorts(session, unit.Name, result);

        if (!skipped)
            {
            // Only a real run records a memo. Skipped and carried results leave the existing memo
            // in place.
            session.Previous[unit.Name] = new SkipMemo(Inputs(session, unit), result);
            }

        foreach (var port in pending)
            {
            if (!port.Energy)
                {
                if (port.Edge is not null)
                    {
                    // One outlet can feed an edge and also be a product, and both receive the same
                    // stream.
                    state.Material[port.Edge] = port.Material!;
                    }

                if (port.Product)
                    {
                    state.MaterialProducts[port.Address] = port.Material!;
                    }
                }
            else
                {
                if (port.Edge is not null)
                    {
                    state.Energy[port.Edge] = port.EnergyStream!;
                    }

                if (port.Product)
                    {
                    state.EnergyProducts[port.Address] = port.EnergyStream!;
                    }
                }
            }

        // UnitOrder keeps the order of first solves. A unit solved again keeps its original
        // position.
        if (!state.Units.ContainsKey(unit.Name))
            {
            state.UnitOrder.Add(unit.Name);
            }

        state.Units[unit.Name] = new SolvedUnit(unit.Name, result, skipped);
        state.Fresh.Add(unit.Name);
        }

    /// <summary>
    /// Describes a unit's outlets without touching solve state. A port no edge leaves
    /// and no product names is a unit with nowhere to send what it produced — a bug, not
    /// a quiet no-op.
    /// </summary>
    private static List<PendingPort> PendingPorts(SolveSession session, string unit, UnitResult result)
        {
        var pending = new List<PendingPort>();

        foreach (var feed in result.Material)
            {
            pending.Add(Describe(session, unit, feed.Port, feed.Streams, energy: false, null));
            }

        foreach (var feed in result.Energy)
            {
            pending.Add(Describe(session, unit, feed.Port, null, energy: true, feed.Streams));
            }

        return pending;
        }

    private static PendingPort Describe(
        SolveSession session,
        string unit,
        string port,
        IReadOnlyList<MaterialStream>? materialStreams,
        bool energy,
        IReadOnlyList<EnergyStream>? energyStreams)
        {
        var address = new PortAddress(unit, port);
        var count = energy ? energyStreams!.Count : materialStreams!.Count;
        // An outlet must carry exactly one stream. Zero or several is an error, not a drop or a
        // merge.
        if (count != 1)
            {
            throw new FlowsheetException(
                $"Unit '{unit}' port '{port}' produced {count} streams. An edge carries one.",
                NotConvergedReason.NotSolved,
                null);
            }

        // When no edge leaves the port, TryGetValue leaves the edge null.
        session.Compiled.Outgoing.TryGetValue(address, out var edge);
        var product = session.Compiled.Products.Contains(address);

        if (edge is null && !product)
            {
            throw new FlowsheetException(
                $"Unit '{unit}' port '{port}' is neither an edge nor a product.",
                NotConvergedReason.NotSolved,
                null);
            }

        return energy
            ? new PendingPort(edge, address, product, Energy: true, Material: null, EnergyStream: energyStreams![0])
            : new PendingPort(edge, address, product, Energy: false, Material: materialStreams![0], EnergyStream: null);
        }

    /// <summary>
    /// Streams at a unit's inlets: boundary feeds and incoming edges, read from the
    /// session's state. A port that nothing fed is left out.
    /// </summary>
    private static UnitInputs Inputs(SolveSession session, IUnitOperation unit)
        {
        var material = new List<PortFeed<MaterialStream>>();
        var energy = new List<PortFeed<EnergyStream>>();

        foreach (var port in unit.Inlets)
            {
            if (port.Kind == PortKind.Material)
                {
                var streams = Incoming(session, unit.Name, port.Name, session.MaterialFeeds, session.State.Material, "stream");
                // A port with no boundary feed and no incoming edge is left out entirely, not
                // passed as an empty list.
                if (streams.Count > 0)
                    {
                    material.Add(new PortFeed<MaterialStream>(port.Name, streams));
                    }
                }
            else
                {
                var streams = Incoming(session, unit.Name, port.Name, session.EnergyFeeds, session.State.Energy, "energy stream");
                if (streams.Count > 0)
                    {
                    energy.Add(new PortFeed<EnergyStream>(port.Name, streams));
                    }
                }
            }

        return new UnitInputs(material, energy);
        }

    private static List<T> Incoming<T>(
        SolveSession session,
        string unit,
        string port,
        Dictionary<PortAddress, List<T>> feeds,
        Dictionary<FlowsheetEdge, T> streams,
        string missing)
        {
        var found = new List<T>();
        var address = new PortAddress(unit, port);

        // Boundary feeds are listed first, then edge streams in compiled order.
        if (feeds.TryGetValue(address, out var boundary))
            {
            found.AddRange(boundary);
            }

        if (session.Compiled.Incoming.TryGetValue(address, out var edges))
            {
            foreach (var edge in edges)
                {
                // An edge with no stream is treated as an error, never as an empty feed.
                if (!streams.TryGetValue(edge, out var stream))
                    {
                    throw new FlowsheetException(
                        $"Edge '{edge.Name}' has no {missing}. The tear set or the run order is wrong.",
                        NotConvergedReason.NotSolved,
                        null);
                    }

                found.Add(stream);
                }
            }

        return found;
        }
        #endregion
    }
