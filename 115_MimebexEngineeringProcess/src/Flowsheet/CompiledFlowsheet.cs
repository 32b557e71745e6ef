/*
 * Converts a flowsheet into integer-indexed tables and a wave schedule for the solver. Compile
 * sorts units, edges, design sets and products ordinally and numbers each unit by its sorted
 * position. It then builds port-keyed edge maps, plus an adjacency list from the edges and from
 * extra links for design-set sources. GraphOrder groups the units into components and component
 * levels, and each level becomes a CompiledWave holding its cyclic components and its single-unit
 * acyclic components ordered into levels. The instance OpenLevels orders a component's nodes once
 * chosen edges and links are removed, and turns a GraphOrder failure into a TearsDidNotOpen error.
 */
namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// The solver's read-only form of an immutable <see cref="Flowsheet"/>.
/// </summary>
internal sealed class CompiledFlowsheet
{
	private CompiledFlowsheet(
		string[] unitNames,
		Dictionary<string, int> index,
		List<FlowsheetEdge> edges,
		Dictionary<string, FlowsheetEdge> edgesByName,
		Dictionary<PortAddress, FlowsheetEdge> outgoing,
		Dictionary<PortAddress, List<FlowsheetEdge>> incoming,
		Dictionary<PortAddress, PortKind> outgoingKind,
		HashSet<PortAddress> products,
		List<PortAddress> productOrder,
		IReadOnlyList<Specs.SetSpec> sets,
		SetLink[] setLinks,
		CompiledWave[] waves)
	{
		UnitNames = unitNames;
		Index = index;
		Edges = edges;
		EdgesByName = edgesByName;
		Outgoing = outgoing;
		Incoming = incoming;
		OutgoingKind = outgoingKind;
		Products = products;
		ProductOrder = productOrder;
		Sets = sets;
		SetLinks = setLinks;
		Waves = waves;
	}

	/// <summary>
	/// Unit names in ordinal order; a unit's position here is the integer id used by Index, the
	/// adjacency lists, SetLinks and every wave.
	/// </summary>
	internal string[] UnitNames { get; }

	internal Dictionary<string, int> Index { get; }

	internal List<FlowsheetEdge> Edges { get; }

	internal Dictionary<string, FlowsheetEdge> EdgesByName { get; }

	/// <summary>
	/// One edge per source port; if several edges leave the same port, the one last in name order
	/// is kept, because the sorted loop overwrites the entry.
	/// </summary>
	internal Dictionary<PortAddress, FlowsheetEdge> Outgoing { get; }

	/// <summary>
	/// Every edge into each destination port, sorted by source unit, then source port, then edge
	/// name.
	/// </summary>
	internal Dictionary<PortAddress, List<FlowsheetEdge>> Incoming { get; }

	/// <summary>
	/// Keyed by both the inlet and the outlet ports of every unit.
	/// </summary>
	internal Dictionary<PortAddress, PortKind> OutgoingKind { get; }

	internal HashSet<PortAddress> Products { get; }

	/// <summary>
	/// The same ports as Products, sorted by unit and then by port name.
	/// </summary>
	internal List<PortAddress> ProductOrder { get; }

	internal IReadOnlyList<Specs.SetSpec> Sets { get; }

	internal SetLink[] SetLinks { get; }

	internal CompiledWave[] Waves { get; }

	internal static CompiledFlowsheet Compile(Flowsheet flowsheet)
	{
		// Every ordering below the public collections is Ordinal. CurrentCulture ordering would change by machine and
		// runtime version: a culture-specific sort is not a total order, so equal names could stay adjacent in arbitrary
		// input order, and the Levels queue is seeded from this list, which would move units between levels and reorder
		// the parallel solve results and the level events. Ordinal makes the order a pure function of the model.
		var units = new IUnitOperation[flowsheet.Units.Count];

		for (var i = 0; i < units.Length; i++)
		{
			units[i] = flowsheet.Units[i];
		}

		Array.Sort(units, (left, right) => string.CompareOrdinal(left.Name, right.Name));

		var unitNames = new string[units.Length];
		var index = new Dictionary<string, int>(units.Length, StringComparer.Ordinal);
		// Successor unit ids per unit; filled from edges and set sources, then sorted ascending
		// before GraphOrder reads it.
		var adjacency = new List<int>[units.Length];

		for (var i = 0; i < units.Length; i++)
		{
			unitNames[i] = units[i].Name;
			index[unitNames[i]] = i;
			adjacency[i] = [];
		}

		var edges = new List<FlowsheetEdge>(flowsheet.Edges);
		edges.Sort((left, right) => string.CompareOrdinal(left.Name, right.Name));

		var edgesByName = new Dictionary<string, FlowsheetEdge>(edges.Count, StringComparer.Ordinal);
		var outgoing = new Dictionary<PortAddress, FlowsheetEdge>();
		var incoming = new Dictionary<PortAddress, List<FlowsheetEdge>>();
		var outgoingKind = new Dictionary<PortAddress, PortKind>();

		foreach (var unit in units)
		{
			foreach (var inlet in unit.Inlets)
			{
				outgoingKind[new PortAddress(unit.Name, inlet.Name)] = inlet.Kind;
			}

			foreach (var outlet in unit.Outlets)
			{
				outgoingKind[new PortAddress(unit.Name, outlet.Name)] = outlet.Kind;
			}
		}

		// Unit pairs already joined by an edge, so a design set adds no second link for the same
		// pair.
		var flowsheetLinks = new HashSet<(int From, int To)>();

		foreach (var edge in edges)
		{
			// Indexing throws KeyNotFoundException if an edge names a unit the flowsheet does not
			// contain.
			var from = index[edge.From.Unit];
			var to = index[edge.To.Unit];

			flowsheetLinks.Add((from, to));
			edgesByName[edge.Name] = edge;

			// Parallel edges between the same two units add the successor once; an edge from a
			// unit to itself adds a self-entry.
			if (!adjacency[from].Contains(to))
			{
				adjacency[from].Add(to);
			}

			outgoing[edge.From] = edge;

			if (!incoming.TryGetValue(edge.To, out var incomingEdges))
			{
				incomingEdges = [];
				incoming[edge.To] = incomingEdges;
			}

			incomingEdges.Add(edge);
		}

		foreach (var incomingEdges in incoming.Values)
		{
			incomingEdges.Sort(CompareIncoming);
		}

		var sets = flowsheet.Sets.ToArray();
		Array.Sort(sets, (left, right) =>
		{
			var unitOrder = string.CompareOrdinal(left.Unit, right.Unit);

			return unitOrder == 0 ? string.CompareOrdinal(left.Name, right.Name) : unitOrder;
		});

		// A design set's source adds a link from the unit that produces it to the unit the design set applies to.
		// A link is recorded once per unit pair, and only where no flowsheet edge already joins the pair.
		var links = new List<SetLink>();
		var linked = new HashSet<(int From, int To)>();

		foreach (var set in sets)
		{
			foreach (var source in set.Sources)
			{
				// Boundary feeds give null and add no link; stream-edge sources resolve to the
				// edge's source unit.
				var producer = UpstreamUnit(source, edgesByName);

				if (producer is null)
				{
					continue;
				}

				var from = index[producer];
				var to = index[set.Unit];

				if (!adjacency[from].Contains(to))
				{
					adjacency[from].Add(to);
				}

				// For example, with an edge from A to B, a source produced by A for a set on B
				// adds no link; two sources produced by C for sets on B add one C-to-B link.
				if (!flowsheetLinks.Contains((from, to)) && linked.Add((from, to)))
				{
					links.Add(new SetLink(SetLink.KeyOf(unitNames[from], unitNames[to]), from, to));
				}
			}
		}

		foreach (var list in adjacency)
		{
			// Ascending successor order keeps what GraphOrder reads independent of the order in
			// which edges and sets were added.
			list.Sort();
		}

		var productSet = new HashSet<PortAddress>();
		var productOrder = new List<PortAddress>();

		foreach (var product in flowsheet.Products)
		{
			productSet.Add(product);
			productOrder.Add(product);
		}

		productOrder.Sort((left, right) =>
		{
			var unitOrder = string.CompareOrdinal(left.Unit, right.Unit);

			return unitOrder == 0 ? string.CompareOrdinal(left.Port, right.Port) : unitOrder;
		});

		var setLinks = links.ToArray();
		var components = GraphOrder.Components(units.Length, adjacency);
		var componentLevels = GraphOrder.ComponentLevels(units.Length, adjacency, components);
		var waves = new CompiledWave[componentLevels.Count];

		for (var wave = 0; wave < componentLevels.Count; wave++)
		{
			waves[wave] = Wave(edges, index, setLinks, componentLevels[wave]);
		}

		return new CompiledFlowsheet(unitNames, index, edges, edgesByName, outgoing, incoming, outgoingKind, productSet, productOrder, sets, setLinks, waves);
	}

	/// <summary>
	/// Orders the given nodes after dropping the torn edges and any set link whose key is in
	/// tornLinks; only edges and links with both ends among the nodes count.
	/// </summary>
	internal int[][] OpenLevels(
		int[] nodes,
		IReadOnlyList<FlowsheetEdge> tornEdges,
		IReadOnlySet<string> tornLinks)
	{
		var tornSet = new HashSet<FlowsheetEdge>(tornEdges);
		var edges = new List<(int From, int To)>();

		foreach (var edge in Edges)
		{
			if (!tornSet.Contains(edge)
				&& Index.TryGetValue(edge.From.Unit, out var from)
				&& Index.TryGetValue(edge.To.Unit, out var to)
				&& Array.IndexOf(nodes, from) >= 0
				&& Array.IndexOf(nodes, to) >= 0)
			{
				edges.Add((from, to));
			}
		}

		foreach (var link in SetLinks)
		{
			if (!tornLinks.Contains(link.Key) && Array.IndexOf(nodes, link.From) >= 0 && Array.IndexOf(nodes, link.To) >= 0)
			{
				edges.Add((link.From, link.To));
			}
		}

		// A FlowsheetException from GraphOrder.Levels is rethrown with the TearsDidNotOpen reason,
		// its message prefixed and the original kept as the inner exception.
		try
		{
			return GraphOrder.Levels(nodes, edges).ToArray();
		}
		catch (FlowsheetException exception)
		{
			throw new FlowsheetException(
				"The selected tears did not open the component. " + exception.Message,
				NotConvergedReason.TearsDidNotOpen,
				exception);
		}
	}
	/// <summary>
	/// Splits one component level into cyclic components and single-unit acyclic ones; the acyclic
	/// units are then put into levels using every edge and set link between them, so dependencies
	/// inside the wave shape that order.
	/// </summary>
	private static CompiledWave Wave(
		List<FlowsheetEdge> edges,
		Dictionary<string, int> index,
		SetLink[] links,
		int[][] level)
	{
		var acyclic = new List<int>();
		var cyclic = new List<CyclicComponent>();

		foreach (var component in level)
		{
			var internalEdges = InternalEdges(edges, index, component);
			var internalLinks = InternalLinks(links, component);

			if (IsCyclic(component, internalEdges, internalLinks))
			{
				cyclic.Add(new CyclicComponent(component, internalEdges, internalLinks));
			}
			else
			{
				// An acyclic component has exactly one node, since IsCyclic treats any larger
				// component as cyclic.
				acyclic.Add(component[0]);
			}
		}

		var acyclic_ = acyclic.ToArray();
		// With no acyclic units GraphOrder.Levels is not called and the wave gets an empty level
		// list.
		int[][] levels = acyclic_.Length == 0 ? [] : OpenLevels(edges, index, links, acyclic_);

		return new CompiledWave(acyclic_, levels, [.. cyclic]);
	}

	/// <summary>
	/// Same filtering as the instance overload but with nothing torn, and a Levels failure
	/// propagates unwrapped.
	/// </summary>
	private static int[][] OpenLevels(
		List<FlowsheetEdge> edges,
		Dictionary<string, int> index,
		SetLink[] links,
		int[] nodes)
	{
		var internalEdges = new List<(int From, int To)>();

		foreach (var edge in edges)
		{
			if (index.TryGetValue(edge.From.Unit, out var from)
				&& index.TryGetValue(edge.To.Unit, out var to)
				&& Array.IndexOf(nodes, from) >= 0
				&& Array.IndexOf(nodes, to) >= 0)
			{
				internalEdges.Add((from, to));
			}
		}

		foreach (var link in links)
		{
			if (Array.IndexOf(nodes, link.From) >= 0 && Array.IndexOf(nodes, link.To) >= 0)
			{
				internalEdges.Add((link.From, link.To));
			}
		}

		return GraphOrder.Levels(nodes, internalEdges).ToArray();
	}
	private static FlowsheetEdge[] InternalEdges(
		List<FlowsheetEdge> edges,
		Dictionary<string, int> index,
		int[] component)
	{
		var members = new HashSet<int>(component);
		var result = new List<FlowsheetEdge>();

		foreach (var edge in edges)
		{
			if (members.Contains(index[edge.From.Unit]) && members.Contains(index[edge.To.Unit]))
			{
				result.Add(edge);
			}
		}

		return [.. result];
	}

	private static SetLink[] InternalLinks(SetLink[] links, int[] component)
	{
		var members = new HashSet<int>(component);
		var result = new List<SetLink>();

		foreach (var link in links)
		{
			if (members.Contains(link.From) && members.Contains(link.To))
			{
				result.Add(link);
			}
		}

		return [.. result];
	}

	/// <summary>
	/// Any component of two or more units counts as cyclic; a single unit does only if an edge or
	/// set link leads from it back to itself.
	/// </summary>
	private static bool IsCyclic(int[] component, FlowsheetEdge[] internalEdges, SetLink[] links)
	{
		if (component.Length > 1)
		{
			return true;
		}

		foreach (var edge in internalEdges)
		{
			if (string.Equals(edge.From.Unit, edge.To.Unit, StringComparison.Ordinal))
			{
				return true;
			}
		}

		foreach (var link in links)
		{
			if (link.From == link.To)
			{
				return true;
			}
		}

		return false;
	}

	// An incoming edge pair is ordered by source unit, then source port, then edge name.
	private static int CompareIncoming(FlowsheetEdge left, FlowsheetEdge right)
	{
		var unitOrder = string.CompareOrdinal(left.From.Unit, right.From.Unit);

		if (unitOrder != 0)
		{
			return unitOrder;
		}

		var portOrder = string.CompareOrdinal(left.From.Port, right.From.Port);

		return portOrder != 0 ? portOrder : string.CompareOrdinal(left.Name, right.Name);
	}

	/// <summary>
	/// Maps a set source to the unit it depends on; an unknown edge name throws
	/// KeyNotFoundException, and an unlisted source type throws a FlowsheetException with
	/// NotSolved.
	/// </summary>
	private static string? UpstreamUnit(Specs.SetSource source, Dictionary<string, FlowsheetEdge> edges)
	{
		return source switch
		{
			Specs.SetSource.UnitResult result => result.Name,
			Specs.SetSource.OutletPort port => port.UnitName,
			Specs.SetSource.StreamEdge edge => edges[edge.Edge].From.Unit,
			// A boundary feed has no upstream unit.
			Specs.SetSource.BoundaryFeed => null,

			var other => throw new FlowsheetException(
				"A set source of type '" + other.GetType().Name + "' is not supported.",
				NotConvergedReason.NotSolved,
				null),
		};
	}
}
