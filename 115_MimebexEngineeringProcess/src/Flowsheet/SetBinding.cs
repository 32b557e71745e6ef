/*
 * Binds compiled set specifications to a unit just before it is solved: each set aimed at the unit
 * reads its sources from the current sweep, yields a finite value, and rewrites the unit. Each
 * source is classed as ready, deferred or missing; a missing source throws, while a deferred one
 * skips the set and raises the sweep's set shift to the deferred constant. For sets that read
 * across a torn dependency, the change from the value remembered in the session is scaled by the
 * flow tolerance and kept as a maximum in the sweep's set shift. Writes to session memory and to
 * that shift happen under the session gate.
 */
namespace Mimebex.Engineering.Process.Flowsheet;

using System;
using System.Runtime.CompilerServices;
using Mimebex.Engineering.Process;
using Mimebex.Engineering.Process.Specs;

internal static class SetBinding
{
    // Logical tear shift used while the graph decides which links tear. Large enough that those
    // links cannot leave flow tolerance before that decision, but small enough to remain finite in
    // arithmetic, diagnostics, and best-effort tracking.
    internal const double DeferredSetShift = 1e9;

    /// <summary>
    /// Applies every matching set in compiled order and feeds each replacement into the next set,
    /// so later sets see earlier rewrites. When no set targets the unit or none is ready, the input
    /// unit is returned as is.
    /// </summary>
    internal static IUnitOperation Apply(SolveSession session, SolveOptions options,
        SweepState state, IUnitOperation unit)
    {
        var current = unit;
        foreach (var spec in session.Compiled.Sets)
        {
            if (!string.Equals(spec.Unit, unit.Name, StringComparison.Ordinal)) continue;
            // Not-ready sets are skipped here; SourcesReady has already thrown for a missing
            // source or raised the shift for a deferred one.
            if (!SourcesReady(session, state, spec)) continue;

            double value;
            // Source and flowsheet errors pass through unchanged, and cancellation is never
            // caught; any other failure in the value function is wrapped with NotSolved.
            try { value = spec.Value(ContextFor(session, state, spec)); }
            catch (SetSourceException) { throw; }
            catch (FlowsheetException) { throw; }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // The source exists, is ready, and its own computation failed while being read.
                throw new FlowsheetException(
                    $"Set '{spec.Name}' failed while reading its source. " + exception.Message,
                    NotConvergedReason.NotSolved);
            }

            // NaN and infinities are rejected before they reach the memory or the unit.
            if (!double.IsFinite(value))
                throw new FlowsheetException($"Set '{spec.Name}' produced a non-finite value.",
                    NotConvergedReason.NotSolved);

            var shift = 0.0;
            // Example: a remembered value with a relative change of 0.002 and a flow tolerance of
            // 0.001 gives a shift of 2. The first tear-dependent read has no memory and takes the
            // deferred shift. Sets not on a tear keep a shift of zero.
            if (DependsOnTear(session, spec, state))
            {
                shift = session.SetMemory.TryGetValue(spec.Name, out var previous)
                    ? StreamOrder.Relative(previous, value) / options.Tolerances.Flow
                    : DeferredSetShift;
            }

            // Memory is updated even when the shift is zero, so the next sweep measures change
            // from this value. SetShift only grows here.
            lock (session.Gate)
            {
                session.SetMemory[spec.Name] = value;
                if (shift > state.SetShift) state.SetShift = shift;
            }

            // The loop matches sets on the original name, so a rename would make later sets in
            // this loop apply to a unit with a different name.
            var replacement = spec.Apply(current, value)
                ?? throw new FlowsheetException($"Set '{spec.Name}' returned a null unit.");
            if (!string.Equals(replacement.Name, unit.Name, StringComparison.Ordinal))
                throw new FlowsheetException(
                    $"Set '{spec.Name}' renamed '{unit.Name}' to '{replacement.Name}'.");
            current = replacement;
        }

        return current;
    }

    /// <summary>
    /// True when at least one compiled set names the unit, compared ordinally; source readiness is
    /// not considered.
    /// </summary>
    internal static bool Targeted(SolveSession session, string unit)
    {
        foreach (var spec in session.Compiled.Sets)
            if (string.Equals(spec.Unit, unit, StringComparison.Ordinal)) return true;
        return false;
    }

    /// <summary>
    /// Ready lets the set run, Defer postpones it behind a tear, and Missing throws.
    /// </summary>
    private enum SourceAvailability
    {
        Ready,
        Defer,
        Missing,
    }

    /// <summary>
    /// Every source is checked before deciding, so a missing source throws even after an earlier
    /// one deferred; a set with no sources is ready.
    /// </summary>
    private static bool SourcesReady(SolveSession session, SweepState state, SetSpec spec)
    {
        var defer = false;
        foreach (var source in spec.Sources)
        {
            var availability = Availability(session, state, spec, source);
            if (availability == SourceAvailability.Defer)
            {
                defer = true;
                continue;
            }

            if (availability == SourceAvailability.Missing)
                throw new SetSourceException(spec.Name, MissingMessage(spec, source));
        }

        if (!defer) return true;

        // A deferred set lifts SetShift to at least DeferredSetShift, the same shift a first
        // tear-dependent read gets in Apply.
        lock (session.Gate)
        {
            if (DeferredSetShift > state.SetShift) state.SetShift = DeferredSetShift;
        }

        return false;
    }

    /// <summary>
    /// Boundary feeds are always ready; an unrecognised source kind counts as missing and so
    /// throws.
    /// </summary>
    private static SourceAvailability Availability(
        SolveSession session, SweepState state, SetSpec spec, SetSource source)
        => source switch
        {
            SetSource.BoundaryFeed => SourceAvailability.Ready,
            SetSource.UnitResult unit
                => UnitAvailability(session, state, spec.Unit, unit.Name),
            SetSource.OutletPort port
                => UnitAvailability(session, state, spec.Unit, port.UnitName),
            SetSource.StreamEdge stream
                => StreamAvailability(session, state, spec.Unit, stream.Edge),
            _ => SourceAvailability.Missing,
        };

    /// <summary>
    /// A unit that ran this sweep is ready. Otherwise a read is allowed only across a torn
    /// dependency: it is ready when a stored result exists and deferred when none does. Example: A
    /// is not fresh, A to B is torn and Units has no A, so the result is Defer.
    /// </summary>
    private static SourceAvailability UnitAvailability(
        SolveSession session, SweepState state, string setUnit, string sourceUnit)
    {
        if (state.Fresh.Contains(sourceUnit)) return SourceAvailability.Ready;
        if (!DependencyTorn(session, sourceUnit, setUnit, state))
            return SourceAvailability.Missing;
        return !state.Units.ContainsKey(sourceUnit)
            ? SourceAvailability.Defer
            : SourceAvailability.Ready;
    }

    /// <summary>
    /// Ready when the producing unit ran this sweep and the edge holds a stream, or when the edge
    /// or its unit link is torn and a stream is present. A torn edge without a stream defers, and
    /// anything else is missing.
    /// </summary>
    private static SourceAvailability StreamAvailability(
        SolveSession session, SweepState state, string setUnit, string edgeName)
    {
        var edge = session.Compiled.EdgesByName[edgeName];
        var streamExists = EdgeHasStream(session, state, edge);
        var currentSourceProduced =
            state.Fresh.Contains(edge.From.Unit) && streamExists;
        var torn = state.TornStreams.Contains(edge)
            || DependencyTorn(session, edge.From.Unit, setUnit, state);

        if (currentSourceProduced && streamExists) return SourceAvailability.Ready;
        if (torn && streamExists) return SourceAvailability.Ready;
        if (torn) return SourceAvailability.Defer;
        return SourceAvailability.Missing;
    }

    private static bool EdgeHasStream(
        SolveSession session, SweepState state, FlowsheetEdge edge)
        => session.Compiled.OutgoingKind[edge.From] == PortKind.Material
            ? state.Material.ContainsKey(edge)
            : state.Energy.ContainsKey(edge);

    /// <summary>
    /// Torn if the link is listed in TornLinks, or if at least one edge joins the two units and
    /// every such edge is a torn stream; no joining edge and no listed link means not torn.
    /// </summary>
    private static bool DependencyTorn(
        SolveSession session, string fromUnit, string toUnit, SweepState state)
    {
        if (state.TornLinks.Contains(SetLink.KeyOf(fromUnit, toUnit))) return true;

        var found = false;
        foreach (var edge in session.Compiled.Edges)
        {
            if (!string.Equals(edge.From.Unit, fromUnit, StringComparison.Ordinal)
                || !string.Equals(edge.To.Unit, toUnit, StringComparison.Ordinal)) continue;
            found = true;
            // A non-tear edge is read only after its source unit has been solved.
            if (!state.TornStreams.Contains(edge)) return false;
        }

        return found;
    }

    /// <summary>
    /// Uses the same tear test as availability, over every source, and one torn source is enough;
    /// boundary feeds never make a set tear-dependent.
    /// </summary>
    private static bool DependsOnTear(SolveSession session, SetSpec spec, SweepState state)
    {
        foreach (var source in spec.Sources)
        {
            switch (source)
            {
                case SetSource.UnitResult unit:
                    if (DependencyTorn(session, unit.Name, spec.Unit, state)) return true;
                    break;
                case SetSource.OutletPort port:
                    if (DependencyTorn(session, port.UnitName, spec.Unit, state)) return true;
                    break;
                case SetSource.StreamEdge edge:
                    var flowsheetEdge = session.Compiled.EdgesByName[edge.Edge];
                    if (state.TornStreams.Contains(flowsheetEdge)
                        || DependencyTorn(session, flowsheetEdge.From.Unit,
                            spec.Unit, state)) return true;
                    break;
            }
        }
        return false;
    }

    private static string MissingMessage(SetSpec spec, SetSource source) => source switch
    {
        SetSource.UnitResult unit
            => $"Set '{spec.Name}' read unit '{unit.Name}' before it ran.",
        SetSource.OutletPort port
            => $"Set '{spec.Name}' read outlet '{port.UnitName}.{port.Port}' before it ran.",
        SetSource.StreamEdge edge
            => $"Set '{spec.Name}' read stream '{edge.Edge}' before it had a stream.",
        SetSource.BoundaryFeed feed
            => $"Set '{spec.Name}' read feed '{feed.UnitName}.{feed.Port}' " +
               "before it was available.",
        _ => "Set '" + spec.Name + "' read a source before it was available.",
    };

    /// <summary>
    /// Each read callback binds the session, the sweep state and the spec, so a failed read names
    /// the set.
    /// </summary>
    private static SetContext ContextFor(
        SolveSession session, SweepState state, SetSpec spec) => new(
            spec,
            edge => MaterialRead(session, state, spec, edge),
            edge => EnergyRead(session, state, spec, edge),
            name => UnitRead(state, spec, name),
            (unit, port) => OutletRead(state, spec, unit, port),
            (unit, port) => EnergyOutletRead(state, spec, unit, port),
            (unit, port) => FeedStream(session, unit, port, spec.Name));

    /// <summary>
    /// An energy edge read as material is rejected before the stream lookup; EnergyRead mirrors
    /// this for the opposite kind.
    /// </summary>
    private static MaterialStream MaterialRead(
        SolveSession session, SweepState state, SetSpec spec, string edge)
    {
        var flowsheetEdge = session.Compiled.EdgesByName[edge];
        if (session.Compiled.OutgoingKind[flowsheetEdge.From] != PortKind.Material)
            throw new SetSourceException(spec.Name,
                $"Set '{spec.Name}' read stream '{edge}' as material, and it is an energy edge.");
        return state.Material.TryGetValue(flowsheetEdge, out var stream)
            ? stream
            : throw new SetSourceException(spec.Name,
                $"Set '{spec.Name}' read stream '{edge}' before it had a stream.");
    }

    private static EnergyStream EnergyRead(
        SolveSession session, SweepState state, SetSpec spec, string edge)
    {
        var flowsheetEdge = session.Compiled.EdgesByName[edge];
        if (session.Compiled.OutgoingKind[flowsheetEdge.From] != PortKind.Energy)
            throw new SetSourceException(spec.Name,
                $"Set '{spec.Name}' read stream '{edge}' as energy, and it is a material edge.");
        return state.Energy.TryGetValue(flowsheetEdge, out var stream)
            ? stream
            : throw new SetSourceException(spec.Name,
                $"Set '{spec.Name}' read stream '{edge}' before it had an energy stream.");
    }

    private static SolvedUnit UnitRead(
        SweepState state, SetSpec spec, string name)
        => state.Units.TryGetValue(name, out var solved)
            ? solved
            : throw new SetSourceException(spec.Name,
                $"Set '{spec.Name}' read unit '{name}' before it ran.");

    /// <summary>
    /// Returns the first stream of the first port with that name that holds any stream. A matching
    /// port with no streams falls through to the not-a-material-outlet error.
    /// </summary>
    private static MaterialStream OutletRead(
        SweepState state, SetSpec spec, string unit, string port)
    {
        if (!state.Units.TryGetValue(unit, out var solved))
            throw new SetSourceException(spec.Name,
                $"Set '{spec.Name}' read outlet '{unit}.{port}' before it ran.");
        foreach (var outlet in solved.Result.Material)
            if (string.Equals(outlet.Port, port, StringComparison.Ordinal)
                && outlet.Streams.Count > 0) return outlet.Streams[0];
        throw new SetSourceException(spec.Name,
            $"Set '{spec.Name}' read outlet '{unit}.{port}', which is not a material outlet.");
    }

    private static EnergyStream EnergyOutletRead(
        SweepState state, SetSpec spec, string unit, string port)
    {
        if (!state.Units.TryGetValue(unit, out var solved))
            throw new SetSourceException(spec.Name,
                $"Set '{spec.Name}' read outlet '{unit}.{port}' before it ran.");
        foreach (var outlet in solved.Result.Energy)
            if (string.Equals(outlet.Port, port, StringComparison.Ordinal)
                && outlet.Streams.Count > 0) return outlet.Streams[0];
        throw new SetSourceException(spec.Name,
            $"Set '{spec.Name}' read outlet '{unit}.{port}', which is not an energy outlet.");
    }

    /// <summary>
    /// Uses the first feed registered at the port; an absent or empty feed list throws.
    /// </summary>
    private static MaterialStream FeedStream(
        SolveSession session, string unit, string port, string spec)
        => session.MaterialFeeds.TryGetValue(new PortAddress(unit, port), out var feeds)
           && feeds.Count > 0
            ? feeds[0]
            : throw new SetSourceException(spec,
                $"Set '{spec}' read a feed at '{unit}.{port}' that is not on the flowsheet.");
}
