using Mimebex.Engineering.Process.Specs;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>A validated, frozen flowsheet: units, named edges, and boundary feeds and products.</summary>
public sealed class Flowsheet
{
    /// <summary>
    /// Copies made by WithMaterialFeed, WithTearGuesses, and same-port WithUnit share this cache,
    /// so the graph is compiled at most once across all of them.
    /// </summary>
    private readonly FlowsheetGraphCache _graph;

    private Flowsheet(
        IReadOnlyList<IUnitOperation> units,
        IReadOnlyList<FlowsheetEdge> edges,
        IReadOnlyList<MaterialFeed> materialFeeds,
        IReadOnlyList<EnergyFeed> energyFeeds,
        IReadOnlyList<PortAddress> products,
        IReadOnlyList<TearGuess> tearGuesses,
        IReadOnlyList<SetSpec> sets,
        FlowsheetGraphCache graph)
    {
        Units = units;
        Edges = edges;
        MaterialFeeds = materialFeeds;
        EnergyFeeds = energyFeeds;
        Products = products;
        TearGuesses = tearGuesses;
        Sets = sets;
        _graph = graph;
    }

    /// <summary>The units, in the order they were built.</summary>
    public IReadOnlyList<IUnitOperation> Units { get; }

    /// <summary>The connections between units.</summary>
    public IReadOnlyList<FlowsheetEdge> Edges { get; }

    /// <summary>The external material feeds.</summary>
    public IReadOnlyList<MaterialFeed> MaterialFeeds { get; }

    /// <summary>The external energy feeds.</summary>
    public IReadOnlyList<EnergyFeed> EnergyFeeds { get; }

    /// <summary>The outlets reported as products.</summary>
    public IReadOnlyList<PortAddress> Products { get; }

    /// <summary>The warm starts given for particular tear edges.</summary>
    public IReadOnlyList<TearGuess> TearGuesses { get; }

    /// <summary>The <c>set</c> specifications.</summary>
    public IReadOnlyList<SetSpec> Sets { get; }

    /// <summary>The unit with <paramref name="name"/>. Throws when there is none.</summary>
    public IUnitOperation Unit(string name)
    {
        // The first unit with this exact name wins. The comparison is ordinal, so "Pump" and
        // "pump" are different units.
        foreach (IUnitOperation unit in Units)
        {
            if (string.Equals(unit.Name, name, StringComparison.Ordinal))
            {
                return unit;
            }
        }

        throw new FlowsheetException("There is no unit '" + name + "'.");
    }

    /// <summary>
    /// A copy of the flowsheet with one same-named unit replaced. The compiled graph is reused
    /// unless the unit's ports change, in which case the copy gets its own graph.
    /// </summary>
    public Flowsheet WithUnit(IUnitOperation unit)
    {
        ArgumentNullException.ThrowIfNull(unit);
        var units = new IUnitOperation[Units.Count];
        var found = false;
        // There is no break, so every unit with this name is replaced, and each keeps its position
        // in Units.
        for (var i = 0; i < Units.Count; i++)
        {
            if (string.Equals(Units[i].Name, unit.Name, StringComparison.Ordinal))
            {
                units[i] = unit;
                found = true;
            }
            else
            {
                units[i] = Units[i];
            }
        }

        if (!found)
        {
            throw new FlowsheetException("There is no unit '" + unit.Name + "' to replace.");
        }

        // The ports are compared against the current unit before replacement. Only when they match
        // is the existing compiled graph kept.
        return Replace(units, null, null, CacheFor(unit));
    }

    /// <summary>
    /// A copy of the flowsheet with one external material feed replaced. The port must already be
    /// fed.
    /// </summary>
    public Flowsheet WithMaterialFeed(string unit, string port, MaterialStream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        var address = new PortAddress(unit, port);
        var feeds = new MaterialFeed[MaterialFeeds.Count];
        var found = false;
        for (var i = 0; i < MaterialFeeds.Count; i++)
        {
            // The !found guard means only the first feed at this address is replaced, even if the
            // list holds more than one.
            if (!found
                && string.Equals(MaterialFeeds[i].Port.Unit, unit, StringComparison.Ordinal)
                && string.Equals(MaterialFeeds[i].Port.Port, port, StringComparison.Ordinal))
            {
                feeds[i] = new MaterialFeed(address, stream);
                found = true;
            }
            else
            {
                feeds[i] = MaterialFeeds[i];
            }
        }

        if (!found)
        {
            throw new FlowsheetException($"There is no material feed at '{address}'.");
        }

        // Reusing the cache relies on the compiled graph depending only on structure. Whichever
        // copy compiles first fills it for every copy.
        return Replace(null, feeds, null, _graph);
    }

    /// <summary>A copy of the flowsheet with the material feed at the given index replaced.</summary>
    public Flowsheet WithMaterialFeed(int index, MaterialStream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // The index must lie in [0, MaterialFeeds.Count). The port is kept and only the stream
        // changes.
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, MaterialFeeds.Count);

        var feeds = MaterialFeeds.ToArray();
        feeds[index] = new MaterialFeed(feeds[index].Port, stream);
        return Replace(null, feeds, null, _graph);
    }

    /// <summary>A copy of the flowsheet with different warm starts. The graph is unchanged.</summary>
    public Flowsheet WithTearGuesses(IReadOnlyList<TearGuess> guesses)
    {
        ArgumentNullException.ThrowIfNull(guesses);
        // The guesses are not checked here. Create's Freeze and validation reject null items and
        // anything else it finds wrong.
        return Replace(null, null, guesses, _graph);
    }

    /// <summary>Compiles the flowsheet once; reused by every solve of this object.</summary>
    internal CompiledFlowsheet Compile()
    {
        return _graph.GetOrCompile(this);
    }

    /// <summary>How many times the graph has been compiled.</summary>
    internal int CompilationCount
    {
        get { return _graph.Count; }
    }

    private FlowsheetGraphCache CacheFor(IUnitOperation replacement)
    {
        // A unit whose ports changed gets a fresh cache, so edges to the new ports are compiled
        // instead of reusing a stale graph.
        return SamePorts(replacement) ? _graph : new FlowsheetGraphCache();
    }

    private bool SamePorts(IUnitOperation replacement)
    {
        foreach (IUnitOperation unit in Units)
        {
            if (string.Equals(unit.Name, replacement.Name, StringComparison.Ordinal))
            {
                return SamePorts(unit.Inlets, replacement.Inlets)
                       && SamePorts(unit.Outlets, replacement.Outlets);
            }
        }

        // If no unit has this name, it is treated as changed, which yields a fresh cache.
        return false;
    }

    private static bool SamePorts(IReadOnlyList<Port> left, IReadOnlyList<Port> right)
    {
        if (left.Count != right.Count)
        {
            return false;
        }

        for (var i = 0; i < left.Count; i++)
        {
            // Ports are compared by position, so the same ports in a different order count as a
            // change.
            if (!string.Equals(left[i].Name, right[i].Name, StringComparison.Ordinal)
                || left[i].Kind != right[i].Kind)
            {
                return false;
            }
        }

        return true;
    }

    private Flowsheet Replace(
        IReadOnlyList<IUnitOperation>? units,
        IReadOnlyList<MaterialFeed>? material,
        IReadOnlyList<TearGuess>? guesses,
        FlowsheetGraphCache graph)
    {
        // Every With* copy goes back through Create, so it is re-frozen and revalidated and can
        // throw just like Build.
        return Create(
            units ?? Units,
            Edges,
            material ?? MaterialFeeds,
            EnergyFeeds,
            Products,
            guesses ?? TearGuesses,
            Sets,
            graph);
    }

    internal static Flowsheet Create(
        IReadOnlyList<IUnitOperation> units,
        IReadOnlyList<FlowsheetEdge> edges,
        IReadOnlyList<MaterialFeed> materialFeeds,
        IReadOnlyList<EnergyFeed> energyFeeds,
        IReadOnlyList<PortAddress> products,
        IReadOnlyList<TearGuess> tearGuesses,
        IReadOnlyList<SetSpec> sets,
        FlowsheetGraphCache? graph = null)
    {
        // Freezing happens before validation, so the validator checks the same copies that get
        // stored, not lists the caller could still change.
        var compiledUnits = Freeze(units, "A flowsheet unit is null.");
        var compiledEdges = Freeze(edges, "A flowsheet edge is null.");
        var compiledMaterialFeeds = Freeze(materialFeeds, "A material feed is null.");
        var compiledEnergyFeeds = Freeze(energyFeeds, "An energy feed is null.");
        var compiledProducts = Freeze(products, "A product port is null.");
        var compiledTearGuesses = Freeze(tearGuesses, "A tear guess is null.");
        var compiledSets = Freeze(sets, "A set spec is null.");
        FlowsheetValidation.Require(
            compiledUnits,
            compiledEdges,
            compiledMaterialFeeds,
            compiledEnergyFeeds,
            compiledProducts,
            compiledTearGuesses,
            compiledSets);
        return new Flowsheet(
            compiledUnits,
            compiledEdges,
            compiledMaterialFeeds,
            compiledEnergyFeeds,
            compiledProducts,
            compiledTearGuesses,
            compiledSets,
            graph ?? new FlowsheetGraphCache());
    }

    // Copies into a fresh array, so a caller-owned list cannot alias the stored sequence.
    private static IReadOnlyList<T> Freeze<T>(IReadOnlyList<T> items, string nullMessage)
        where T : class
    {
        ArgumentNullException.ThrowIfNull(items);
        var copy = new T[items.Count];
        for (var i = 0; i < copy.Length; i++)
        {
            // A null item throws ArgumentException with the given message and no parameter name.
            copy[i] = items[i] ?? throw new ArgumentException(nullMessage);
        }

        // A read-only wrapper is used so callers cannot cast the list back to an array and write
        // to it.
        return Array.AsReadOnly(copy);
    }
}

/// <summary>Builds a <see cref="Flowsheet"/> and validates it at <see cref="Build"/>.</summary>
public sealed class FlowsheetBuilder
{
    private readonly List<IUnitOperation> _units = new();
    private readonly List<FlowsheetEdge> _edges = new();
    private readonly List<MaterialFeed> _material = new();
    private readonly List<EnergyFeed> _energy = new();
    private readonly List<PortAddress> _products = new();
    private readonly List<TearGuess> _guesses = new();
    private readonly List<SetSpec> _sets = new();

    /// <summary>Adds a unit.</summary>
    public FlowsheetBuilder Add(IUnitOperation unit)
    {
        ArgumentNullException.ThrowIfNull(unit);
        // Duplicate names are not checked here. They reach validation at Build.
        _units.Add(unit);
        return this;
    }

    /// <summary>Connects an outlet to an inlet. The edge gets a default name.</summary>
    public FlowsheetBuilder Connect(string fromUnit, string fromPort, string toUnit, string toPort)
    {
        // For example, M1.out into H1.in gets the name "M1.out->H1.in".
        return Connect(EdgeName(fromUnit, fromPort, toUnit, toPort), fromUnit, fromPort, toUnit, toPort, TearPreference.Automatic);
    }

    /// <summary>Connects an outlet to an inlet under an explicit name.</summary>
    public FlowsheetBuilder Connect(string name, string fromUnit, string fromPort, string toUnit, string toPort, TearPreference preference)
    {
        // A blank name is rejected by the FlowsheetEdge constructor, immediately rather than at
        // Build.
        _edges.Add(new FlowsheetEdge(name, new PortAddress(fromUnit, fromPort), new PortAddress(toUnit, toPort), preference));
        return this;
    }

    /// <summary>Marks an edge as a preferred tear stream.</summary>
    public FlowsheetBuilder Tear(string edgeName)
    {
        return Preference(edgeName, TearPreference.Tear);
    }

    /// <summary>Marks an edge as a tear stream that is never chosen.</summary>
    public FlowsheetBuilder NeverTear(string edgeName)
    {
        return Preference(edgeName, TearPreference.NeverTear);
    }

    /// <summary>Feeds a material stream into an inlet.</summary>
    public FlowsheetBuilder Feed(string unit, string port, MaterialStream stream)
    {
        _material.Add(new MaterialFeed(new PortAddress(unit, port), stream));
        return this;
    }

    /// <summary>Feeds an energy stream into an inlet.</summary>
    public FlowsheetBuilder Feed(string unit, string port, EnergyStream stream)
    {
        _energy.Add(new EnergyFeed(new PortAddress(unit, port), stream));
        return this;
    }

    /// <summary>Reports an outlet as a product.</summary>
    public FlowsheetBuilder Product(string unit, string port)
    {
        _products.Add(new PortAddress(unit, port));
        return this;
    }

    /// <summary>Adds a <c>set</c> specification.</summary>
    public FlowsheetBuilder Set(SetSpec spec)
    {
        ArgumentNullException.ThrowIfNull(spec);
        _sets.Add(spec);
        return this;
    }

    /// <summary>Gives a tear edge a warm start.</summary>
    public FlowsheetBuilder Guess(string edgeName, MaterialStream stream)
    {
        _guesses.Add(new TearGuess(edgeName, stream));
        return this;
    }

    /// <summary>Validates and freezes the flowsheet.</summary>
    public Flowsheet Build()
    {
        // Create copies these lists, so editing the builder after Build does not affect the
        // returned flowsheet.
        return Flowsheet.Create(_units, _edges, _material, _energy, _products, _guesses, _sets);
    }

    /// <summary>The default name given to a connection when none is supplied.</summary>
    public static string EdgeName(string fromUnit, string fromPort, string toUnit, string toPort)
    {
        return fromUnit + "." + fromPort + "->" + toUnit + "." + toPort;
    }

    private FlowsheetBuilder Preference(string edgeName, TearPreference preference)
    {
        if (string.IsNullOrWhiteSpace(edgeName))
        {
            throw new ArgumentException("An edge name is required.", nameof(edgeName));
        }

        var marked = false;
        // Every edge with this name is marked. A later call overrides an earlier one, so Tear
        // followed by NeverTear leaves NeverTear.
        for (var i = 0; i < _edges.Count; i++)
        {
            if (string.Equals(_edges[i].Name, edgeName, StringComparison.Ordinal))
            {
                // Edges are immutable, so the list entry is replaced with a modified copy.
                _edges[i] = _edges[i].WithPreference(preference);
                marked = true;
            }
        }

        if (!marked)
        {
            // An unknown edge name fails at the call, not at Build.
            throw new FlowsheetException($"There is no edge '{edgeName}' to mark as {preference}.");
        }

        return this;
    }
}

/// <summary>The flowsheet failed structurally or the runner could not solve it.</summary>
public sealed class FlowsheetException : Exception
{
    /// <summary>The reason, when the failure has one.</summary>
    public NotConvergedReason? Reason { get; }

    /// <summary>A validation or execution failure.</summary>
    public FlowsheetException(string message)
        : this(message, null)
    {
    }

    /// <summary>A failure with an inner exception.</summary>
    public FlowsheetException(string message, Exception? innerException)
        : base(message, innerException)
    {
        // A blank message makes the constructor throw ArgumentException, so the caller sees that
        // exception instead of a FlowsheetException.
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentException("A flowsheet failure needs a message.", nameof(message));
        }
    }

    /// <summary>A failure with its reason.</summary>
    public FlowsheetException(string message, NotConvergedReason reason, Exception? innerException = null)
        : base(message, innerException)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentException("A flowsheet failure needs a message.", nameof(message));
        }

        // The other constructors leave Reason null. The runner maps null to NotSolved.
        Reason = reason;
    }
}

/// <summary>A lazily compiled graph, shared by flowsheets with the same structure.</summary>
internal sealed class FlowsheetGraphCache
{
    private readonly object _gate = new();
    private CompiledFlowsheet? _graph;
    private int _count;

    internal int Count
    {
        get { lock (_gate) { return _count; } }
    }

    internal CompiledFlowsheet GetOrCompile(Flowsheet flowsheet)
    {
        // This is a fast path once compiled. The lock below makes sure only one caller compiles,
        // so Count counts real compilations.
        if (_graph is not null)
        {
            return _graph;
        }

        lock (_gate)
        {
            if (_graph is not null)
            {
                return _graph;
            }

            // This compiles from whichever flowsheet arrives first, which may be a different copy
            // than later callers.
            _graph = CompiledFlowsheet.Compile(flowsheet);
            _count++;
            return _graph;
        }
    }
}
