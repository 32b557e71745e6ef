/*
 * Checks a proposed flowsheet before it is solved and throws FlowsheetException at the first rule
 * that is broken. Require indexes units by name and every declared port by address and role. It
 * then walks edges, material and energy feeds, and products, counting how often each outlet and
 * inlet is used, and checks those counts against each port's declared count. Tear guesses and set
 * specifications are checked against the edge and unit names gathered earlier. Last, units joined
 * by material edges are grouped with a union-find, and each group that carries material must get
 * one fluid package from its feeds, with tear guesses unable to bring a second.
 */
using Mimebex.Engineering.Process.Specs;

namespace Mimebex.Engineering.Process.Flowsheet;

internal static class FlowsheetValidation
{
    /// <summary>
    /// Dictionary key for a port. Record-struct value equality makes the same unit and port name
    /// two distinct keys as inlet and as outlet, so a unit may reuse a name across the two roles.
    /// </summary>
    private readonly record struct PortKey(
        PortAddress Address,
        PortRole Role);

    /// <summary>
    /// Names a declared port as unit and port.
    /// </summary>
    /// <param name="Address">The unit and named port.</param>
    /// <param name="Port">The declared port.</param>
    /// <param name="Role">Whether the port is an outlet or an inlet.</param>
    private readonly record struct DeclaredPort(
        PortAddress Address,
        Port Port,
        PortRole Role);

    /// <summary>
    /// Role is part of every PortKey, so a lookup finds a port only when it passes the role the
    /// port was declared with.
    /// </summary>
    private enum PortRole
    {
        Inlet = 0,
        Outlet = 1,
    }

    /// <summary>
    /// Runs the checks in a fixed order, and later steps rely on earlier ones: RequireOnePackage
    /// indexes byName with edge and feed units without checking them, which holds only once the
    /// edge, feed and port checks above have passed.
    /// </summary>
    internal static void Require(
        IReadOnlyList<IUnitOperation> units,
        IReadOnlyList<FlowsheetEdge> edges,
        IReadOnlyList<MaterialFeed> materialFeeds,
        IReadOnlyList<EnergyFeed> energyFeeds,
        IReadOnlyList<PortAddress> products,
        IReadOnlyList<TearGuess> tearGuesses,
        IReadOnlyList<SetSpec> sets)
    {
        if (units.Count == 0)
        {
            throw new FlowsheetException("A flowsheet needs at least one unit.");
        }

        // IndexUnits rejects blank and duplicate names, and Declare rejects a port name repeated
        // within one role, so from here on each name and each port key maps to a single entry.
        var byName = IndexUnits(units);
        var ports = Declare(units);
        // Usage counters per port; a port absent from the dictionary counts as zero through
        // GetValueOrDefault.
        var outletUse = new Dictionary<PortKey, int>();
        var inletUse = new Dictionary<PortKey, int>();
        // Edge names are compared ordinally, so 'S1' and 's1' are two different edges.
        var edgeNames = new HashSet<string>(StringComparer.Ordinal);

        foreach (var edge in edges)
        {
            if (!edgeNames.Add(edge.Name))
            {
                throw new FlowsheetException($"Edge '{edge.Name}' is named more than once.");
            }

            // RequirePort throws when the unit is missing or the port is not declared in that
            // role, so an edge written backwards fails here.
            var from = RequirePort(byName, ports, edge.From, PortRole.Outlet);
            var to = RequirePort(byName, ports, edge.To, PortRole.Inlet);

            // Both ends of an edge must be of one kind, so a material outlet cannot feed an energy
            // inlet.
            if (from.Kind != to.Kind)
            {
                throw new FlowsheetException(
                    $"Edge '{edge.Name}' leaves a {Kind(from.Kind)} port and enters a {Kind(to.Kind)} port.");
            }

            // Counts grow without a limit here; limits are applied per port only after all edges,
            // feeds and products have been seen.
            var outletKey = Key(edge.From, PortRole.Outlet);
            outletUse[outletKey] = outletUse.GetValueOrDefault(outletKey) + 1;

            var inletKey = Key(edge.To, PortRole.Inlet);
            inletUse[inletKey] = inletUse.GetValueOrDefault(inletKey) + 1;
        }

        // A boundary feed occupies an inlet just as an edge does, so an inlet fed by both an edge
        // and a feed counts two.
        foreach (var feed in materialFeeds)
        {
            if (RequirePort(byName, ports, feed.Port, PortRole.Inlet).Kind != PortKind.Material)
            {
                throw new FlowsheetException($"Material feed '{feed.Port}' is not a material inlet.");
            }

            var key = Key(feed.Port, PortRole.Inlet);
            inletUse[key] = inletUse.GetValueOrDefault(key) + 1;
        }

        foreach (var feed in energyFeeds)
        {
            if (RequirePort(byName, ports, feed.Port, PortRole.Inlet).Kind != PortKind.Energy)
            {
                throw new FlowsheetException($"Energy feed '{feed.Port}' is not an energy inlet.");
            }

            var key = Key(feed.Port, PortRole.Inlet);
            inletUse[key] = inletUse.GetValueOrDefault(key) + 1;
        }

        // Products are checked to be outlets but are not added to outletUse; the per-port pass
        // below combines the two.
        var productKeys = new HashSet<PortKey>();
        foreach (var product in products)
        {
            RequirePort(byName, ports, product, PortRole.Outlet);
            if (!productKeys.Add(Key(product, PortRole.Outlet)))
            {
                throw new FlowsheetException($"Product '{product}' is declared more than once.");
            }
        }

        // Every declared port is visited, including ones no edge or feed mentions, which is how
        // unconnected required ports are found.
        foreach (var (key, declared) in ports)
        {
            if (declared.Role == PortRole.Outlet)
            {
                var connections = outletUse.GetValueOrDefault(key);
                var product = productKeys.Contains(key);

                // An outlet goes to at most one place, one edge or the product list. Example: an
                // outlet with one edge that is also listed as a product has connections 1 and
                // product true and is rejected.
                if (connections > 1 || (connections == 1 && product))
                {
                    throw new FlowsheetException(
                        $"Outlet '{declared.Address}' is connected more than once.");
                }

                // A product counts as connected, so a required outlet may end the flowsheet
                // instead of feeding an edge.
                if (connections == 0 && !product && declared.Port.Count.IsRequired)
                {
                    throw new FlowsheetException(
                        $"Required outlet '{declared.Address}' is not connected.");
                }

                continue;
            }

            // feeds is the sum of edges and boundary feeds into this inlet.
            var feeds = inletUse.GetValueOrDefault(key);
            var count = declared.Port.Count;

            // A null Maximum sets no upper bound. Example: with Minimum 1 and Maximum 1, one edge
            // plus one material feed gives feeds 2 and fails here; with neither, feeds 0 fails the
            // Minimum check below.
            if (count.Maximum is { } maximum && feeds > maximum)
            {
                throw new FlowsheetException($"Inlet '{declared.Address}' is connected more than once.");
            }

            if (feeds < count.Minimum)
            {
                throw new FlowsheetException($"Required inlet '{declared.Address}' is not connected.");
            }

        }

        // A tear guess must name a declared edge, and each edge takes at most one guess; whether
        // that edge is material is checked later in RequireOnePackage.
        var guessed = new HashSet<string>(StringComparer.Ordinal);
        foreach (var guess in tearGuesses)
        {
            if (!guessed.Add(guess.Edge))
            {
                throw new FlowsheetException($"Tear edge '{guess.Edge}' has more than one guess.");
            }

            if (!edgeNames.Contains(guess.Edge))
            {
                throw new FlowsheetException($"Tear guess '{guess.Edge}' is not an edge.");
            }
        }

        var setNames = new HashSet<string>(StringComparer.Ordinal);
        foreach (var spec in sets)
        {
            if (!setNames.Add(spec.Name))
            {
                throw new FlowsheetException($"Set '{spec.Name}' is declared more than once.");
            }

            // The set's unit is looked up with the ordinal comparer that IndexUnits used.
            if (!byName.ContainsKey(spec.Unit))
            {
                throw new FlowsheetException(
                    $"Set '{spec.Name}' names a unit '{spec.Unit}' that is not on the flowsheet.");
            }

            RequireSources(spec, byName, ports, edgeNames, materialFeeds);
        }

        // A component with no feed could not be solved whatever the order,
        // so it is named here instead of failing inside the unit that
        // notices late.
        RequireOnePackage(units, byName, edges, materialFeeds, tearGuesses);
    }

    /// <summary>
    /// Checks that every source a set reads exists now: a unit, a declared outlet, an edge name, or
    /// a material boundary feed. The first missing source throws, and a source of any other type
    /// throws instead of being skipped.
    /// </summary>
    private static void RequireSources(
        SetSpec spec,
        Dictionary<string, int> units,
        Dictionary<PortKey, DeclaredPort> ports,
        HashSet<string> edges,
        IReadOnlyList<MaterialFeed> materialFeeds)
    {
        foreach (var source in spec.Sources)
        {
            switch (source)
            {
                case SetSource.UnitResult result:
                    if (!units.ContainsKey(result.Name))
                    {
                        throw new FlowsheetException(
                            $"Set '{spec.Name}' reads unit '{result.Name}', which is not on the flowsheet.");
                    }
                    break;

                case SetSource.OutletPort port:
                    var address = new PortAddress(port.UnitName, port.Port);
                    // One message covers both a missing unit and a missing outlet; an inlet of
                    // that name does not match, because the key carries the outlet role.
                    if (!units.ContainsKey(port.UnitName) ||
                       !ports.ContainsKey(Key(address, PortRole.Outlet)))
                    {
                        throw new FlowsheetException(
                            $"Set '{spec.Name}' reads outlet '{port.UnitName}.{port.Port}', which is not an outlet.");
                    }
                    break;

                case SetSource.StreamEdge stream:
                    if (!edges.Contains(stream.Edge))
                    {
                        throw new FlowsheetException(
                            $"Set '{spec.Name}' reads stream '{stream.Edge}', which is not an edge.");
                    }
                    break;

                // Only material feeds are searched, so an energy feed at that address does not
                // satisfy this source.
                case SetSource.BoundaryFeed feed:
                    // Presence here, value at solve.
                    if (!HasMaterialFeed(materialFeeds, feed.UnitName, feed.Port))
                    {
                        throw new FlowsheetException(
                            $"Set '{spec.Name}' reads a feed at '{feed.UnitName}.{feed.Port}' that is not on the flowsheet.");
                    }
                    break;

                default:
                    throw new FlowsheetException($"Set '{spec.Name}' has an unknown source.");
            }
        }
    }

    /// <summary>
    /// Linear scan with ordinal comparison of unit and port names; returns true on the first
    /// material feed at that address.
    /// </summary>
    private static bool HasMaterialFeed(
        IReadOnlyList<MaterialFeed> feeds,
        string unit,
        string port)
    {
        foreach (var feed in feeds)
        {
            if (string.Equals(feed.Port.Unit, unit, StringComparison.Ordinal) &&
                string.Equals(feed.Port.Port, port, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Units joined by material edges form one component. Every component that carries material
    /// must receive a package from its feeds, and no component may hold two different packages.
    /// Energy edges never join units.
    /// </summary>
    private static void RequireOnePackage(
        IReadOnlyList<IUnitOperation> units,
        Dictionary<string, int> byName,
        IReadOnlyList<FlowsheetEdge> edges,
        IReadOnlyList<MaterialFeed> materialFeeds,
        IReadOnlyList<TearGuess> tearGuesses)
    {
        // Each unit starts as its own root; indices follow the order of units, matching the
        // positions stored in byName.
        var parent = new int[units.Count];
        for (var i = 0; i < parent.Length; i++)
        {
            parent[i] = i;
        }

        foreach (var edge in edges)
        {
            // edge.From is an outlet already checked to share its kind with edge.To, so that one
            // end decides whether the edge is material.
            if (KindOf(units, byName, edge.From) != PortKind.Material)
            {
                continue;
            }

            Union(parent, byName[edge.From.Unit], byName[edge.To.Unit]);
        }

        var package = new IFluidPackage?[units.Count];
        var seen = new bool[units.Count];

        // Roots are looked up only after every union, so all feeds in one component land on the
        // same root even though Find shortens paths as it goes.
        foreach (var feed in materialFeeds)
        {
            var root = Find(parent, byName[feed.Port.Unit]);
            seen[root] = true;
            Assign(package, root, feed.Stream.Package, feed.Port.Unit);
        }

        // A component with material edges but no feed is marked seen as well, so it is caught
        // below. A unit with no material edge or feed is never seen and needs no package.
        foreach (var edge in edges)
        {
            if (KindOf(units, byName, edge.From) == PortKind.Material)
            {
                seen[Find(parent, byName[edge.From.Unit])] = true;
            }
        }

        // Only roots carry seen and package entries, so parent[i] == i picks exactly one entry per
        // component.
        for (var i = 0; i < units.Count; i++)
        {
            if (parent[i] == i && seen[i] && package[i] is null)
            {
                throw new FlowsheetException(
                    $"The material component containing '{units[i].Name}' has no feed.");
            }
        }

        // Guesses are applied after the no-feed check, so a tear guess cannot stand in for a
        // missing feed; it can only offer a package, which must be the one the feeds gave.
        foreach (var guess in tearGuesses)
        {
            // Edge throws when the guess names no edge, which the name check in Require has
            // already ruled out.
            var edge = Edge(edges, guess.Edge);
            if (KindOf(units, byName, edge.From) != PortKind.Material)
            {
                throw new FlowsheetException(
                    $"Tear guess '{guess.Edge}' is on an energy edge. Guess a material tear.");
            }

            var root = Find(parent, byName[edge.From.Unit]);
            Assign(package, root, guess.Stream.Package, edge.From.Unit);
        }
    }

    /// <summary>
    /// Packages compare by reference, so two separate package objects conflict even if they hold
    /// the same data. The first candidate for a root is kept, and every later one must be that same
    /// instance.
    /// </summary>
    private static void Assign(IFluidPackage?[] package, int root, IFluidPackage candidate, string unit)
    {
        if (package[root] is null)
        {
            package[root] = candidate;
            return;
        }

        if (!ReferenceEquals(package[root], candidate))
        {
            throw new FlowsheetException(
                $"The material component containing '{unit}' has more than one fluid package.");
        }
    }

    /// <summary>
    /// Linear search by ordinal name that returns the first match; edge names are unique once
    /// Require has checked them.
    /// </summary>
    private static FlowsheetEdge Edge(
        IReadOnlyList<FlowsheetEdge> edges,
        string name)
    {
        foreach (var edge in edges)
        {
            if (string.Equals(edge.Name, name, StringComparison.Ordinal))
            {
                return edge;
            }
        }

        throw new FlowsheetException($"Tear guess '{name}' is not an edge.");
    }

    /// <summary>
    /// Searches the unit's outlets before its inlets, so a name used in both roles resolves to the
    /// outlet's kind; every caller here passes an outlet address. Throws when no port has the name.
    /// </summary>
    private static PortKind KindOf(
        IReadOnlyList<IUnitOperation> units,
        Dictionary<string, int> byName,
        PortAddress address)
    {
        var unit = units[byName[address.Unit]];
        foreach (var outlet in unit.Outlets)
        {
            if (string.Equals(outlet.Name, address.Port, StringComparison.Ordinal))
            {
                return outlet.Kind;
            }
        }

        foreach (var inlet in unit.Inlets)
        {
            if (string.Equals(inlet.Name, address.Port, StringComparison.Ordinal))
            {
                return inlet.Kind;
            }
        }

        throw new FlowsheetException($"'{address}' is not a port.");
    }

    /// <summary>
    /// Path halving: each step points the node at its grandparent, so repeated lookups shorten
    /// chains while the returned root stays the same.
    /// </summary>
    private static int Find(int[] parent, int index)
    {
        while (parent[index] != index)
        {
            parent[index] = parent[parent[index]];
            index = parent[index];
        }

        return index;
    }

    /// <summary>
    /// Attaches the right root under the left with no rank or size, so the first argument's root
    /// survives the merge.
    /// </summary>
    private static void Union(int[] parent, int left, int right)
    {
        var leftRoot = Find(parent, left);
        var rightRoot = Find(parent, right);
        if (leftRoot != rightRoot)
        {
            parent[rightRoot] = leftRoot;
        }
    }

    /// <summary>
    /// Maps each name to its position in units, using an ordinal comparer; those positions are the
    /// indices the union-find arrays use. Whitespace-only names are rejected like empty ones.
    /// </summary>
    private static Dictionary<string, int> IndexUnits(IReadOnlyList<IUnitOperation> units)
    {
        var index = new Dictionary<string, int>(units.Count, StringComparer.Ordinal);

        for (var i = 0; i < units.Count; i++)
        {
            var name = units[i].Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new FlowsheetException("A unit needs a name.");
            }

            if (!index.TryAdd(name, i))
            {
                throw new FlowsheetException($"Unit '{name}' is added more than once.");
            }
        }

        return index;
    }

    /// <summary>
    /// Builds one entry per unit, port name and role; the same name may appear once as an inlet and
    /// once as an outlet.
    /// </summary>
    private static Dictionary<PortKey, DeclaredPort> Declare(IReadOnlyList<IUnitOperation> units)
    {
        var ports = new Dictionary<PortKey, DeclaredPort>();
        foreach (var unit in units)
        {
            AddPorts(ports, unit.Name, unit.Inlets, PortRole.Inlet);
            AddPorts(ports, unit.Name, unit.Outlets, PortRole.Outlet);
        }

        return ports;
    }

    private static void AddPorts(
        Dictionary<PortKey, DeclaredPort> ports,
        string unit,
        IReadOnlyList<Port> declared,
        PortRole role)
    {
        foreach (var port in declared)
        {
            var address = new PortAddress(unit, port.Name);
            if (!ports.TryAdd(Key(address, role), new DeclaredPort(address, port, role)))
            {
                throw new FlowsheetException(
                    $"Unit '{unit}' declares port '{port.Name}' more than once.");
            }
        }
    }

    /// <summary>
    /// Checks the unit before the port so that a missing unit gets its own message, then returns
    /// the declared Port so callers can compare its Kind.
    /// </summary>
    private static Port RequirePort(
        Dictionary<string, int> units,
        Dictionary<PortKey, DeclaredPort> ports,
        PortAddress address,
        PortRole role)
    {
        if (!units.ContainsKey(address.Unit))
        {
            throw new FlowsheetException($"There is no unit '{address.Unit}'.");
        }

        if (!ports.TryGetValue(Key(address, role), out var declared) ||
            declared.Role != role)
        {
            var word = role == PortRole.Outlet ? "outlet" : "inlet";
            throw new FlowsheetException($"'{address}' is not an {word}.");
        }

        return declared.Port;
    }

    private static PortKey Key(PortAddress address, PortRole role) => new(address, role);

    /// <summary>
    /// Any kind other than Material is reported as "energy" in messages.
    /// </summary>
    private static string Kind(PortKind kind) => kind == PortKind.Material ? "material" : "energy";
}
