/*
 * Computes a bubble and dew phase envelope for a multicomponent mixture by sampling saturation
 * pressures at round temperatures. Calculate first resolves a critical point, builds the grid with
 * the critical temperature forced in, and has Sample fill per-temperature dictionaries of bubble,
 * lower-dew and upper-dew pressures. A second pass refines around the highest-pressure and hottest
 * samples and probes once where the dew edges pinch together. The dictionaries are then floored at
 * the start pressure, stitched into continuous limbs, trimmed and closed at the critical point.
 * Gaps found along the way are gathered in SampledBranchGaps reports that are attached to the
 * result.
 */
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using EnvelopeCriticalPoint = Mimebex.Engineering.Thermodynamics.Envelopes.CriticalPoint;

namespace Mimebex.Engineering.Thermodynamics.Envelopes;

/// <summary>
/// Phase-envelope calculator: computes the bubble and dew phase envelope from
/// bubble- and dew-point saturation, sampled on a round temperature grid that is
/// refined around the critical point.
/// <para>
/// Unlike <see cref="TemperatureSweepEnvelopeCalculator"/> this is NOT a temperature
/// sweep. The temperatures are placed on round numbers (the grid is refined from
/// <see cref="CoarseStep"/> to <see cref="FineStep"/> inside
/// <see cref="RefineWindow"/> °C of the critical temperature, with the critical
/// temperature forced in as a node), the critical point comes from the
/// <see cref="EnvelopeCriticalPoint.HeidemannKhalilCriticalPointSolver"/> unless another
/// solver is supplied, and the cricondenbar / cricondentherm are taken as the
/// maximum-pressure / maximum-temperature samples rather than a dome-peak solve.
/// </para>
/// </summary>
public class RoundGridEnvelopeCalculator : IPhaseEnvelopeCalculator
{
    /// <summary>Temperature step (°C) for the coarse rounded grid.</summary>
    public const double DefaultCoarseStep = 5.0;

    /// <summary>Temperature step (°C) for the fine (critical) rounded grid.</summary>
    public const double DefaultFineStep = 1.0;

    /// <summary>Inner half-window (°C) around the critical temperature that is sampled on the fine grid.</summary>
    public const double DefaultRefineWindow = 10.0;

    // Two abscissae within this many °C are the same grid node.
    internal const double AbscissaTolerance = 1e-9;

    // A pressure is continuous with its predecessor when it lies between these multiples of it.
    internal const double ContinuityLo = 0.3;
    /// <summary>
    /// Example: after a kept pressure of 20, the next node is continuous only if it lies strictly
    /// between 6 and 60.
    /// </summary>
    internal const double ContinuityHi = 3.0;

    // Pressures at or above Pmax*PmaxRunawayFraction are treated as solver runaway.
    internal const double PmaxRunawayFraction = 0.95;

    /// <summary>
    /// Serves both as the Saturation iteration cap and as the iteration limit of the stability test
    /// in StableAboveBubble.
    /// </summary>
    internal const int BubbleIterations = 1000;

    // Relative pressure offset above a bubble point at which stability is probed.
    internal const double AboveBubbleProbe = 0.01;

    /// <summary>Maximum temperature distance (°C) between a limb end and the critical point for appending a critical join.</summary>
    internal const double JoinAppendMaxDeltaT = 8.0;

    /// <summary>
    /// Maximum relative pressure gap between a limb end and the critical point when appending a critical join.
    /// </summary>
    internal const double JoinAppendMaxDeltaPRel = 0.12;

    /// <inheritdoc />
    public string Name => "Round Grid";

    /// <summary>
    /// The coarse step (°C) of the round grid.
    /// </summary>
    public double CoarseStep { get; init; } = DefaultCoarseStep;

    /// <summary>
    /// The fine step (°C) of the round grid used inside <c>RefineWindow</c> of the critical temperature.
    /// </summary>
    public double FineStep { get; init; } = DefaultFineStep;

    /// <summary>
    /// The half-window (°C) around the critical temperature that is sampled on the fine grid.
    /// </summary>
    public double RefineWindow { get; init; } = DefaultRefineWindow;

    /// <summary>
    /// The default round-grid envelope calculator.
    /// </summary>
    public static RoundGridEnvelopeCalculator Default { get; } = new();

    /// <summary>
    /// Builds the round temperature grid: <c>coarseStep</c> multiples across
    /// <c>[tMin, tMax]</c>, with the <c>forcedNodes</c> (typically the critical
    /// temperature) added exactly and a <c>fineStep</c> round-number grid laid within
    /// <c>refineWindow</c> of each forced node.
    /// </summary>
    public static IReadOnlyList<double> BuildTemperatureGrid(
        double tMin,
        double tMax,
        IEnumerable<double>? forcedNodes = null,
        double coarseStep = DefaultCoarseStep,
        double fineStep = DefaultFineStep,
        double refineWindow = DefaultRefineWindow)
    {
        // Both steps divide the temperature range in AddRoundSteps, so zero or negative values are
        // rejected before any grid is built.
        if (coarseStep <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(coarseStep), coarseStep, "Step must be positive.");
        }

        if (fineStep <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(fineStep), fineStep, "Step must be positive.");
        }

        if (refineWindow < 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(refineWindow), refineWindow, "Window must be non-negative.");
        }

        // An inverted range gives an empty grid instead of an exception, and Calculate checks for
        // the same case before calling.
        if (tMax < tMin)
        {
            return Array.Empty<double>();
        }

        // The sorted set keeps the nodes ascending and drops exact duplicates; Dedup later removes
        // values that differ only by rounding.
        var set = new SortedSet<double>();
        // Example: tMin 212.3, tMax 238 and step 5 give 215, 220, 225, 230 and 235.
        AddRoundSteps(set, tMin, tMax, coarseStep);
        if (forcedNodes is not null)
        {
            foreach (var node in forcedNodes)
            {
                // Non-finite nodes and nodes outside the range (beyond the tolerance) are skipped,
                // and so get no fine grid around them either.
                if (!double.IsFinite(node) || node < tMin - AbscissaTolerance || node > tMax + AbscissaTolerance)
                {
                    continue;
                }

                set.Add(node);
                // The fine window is clipped to the range. Example: node 231.4, window 10, step 1
                // and tMax 238 add 222 through 238 on top of 231.4 itself.
                AddRoundSteps(set, Math.Max(tMin, node - refineWindow), Math.Min(tMax, node + refineWindow), fineStep);
            }
        }

        // The returned list is ascending with no two nodes within AbscissaTolerance of each other.
        return Dedup(set);
    }

    /// <inheritdoc />
    public PhaseEnvelopeResult Calculate(CubicEoS eos, Mixture mixture, PhaseEnvelopeOptions options)
    {
        var components = mixture.ComponentsArray;
        if (components.Length == 0)
        {
            return PhaseEnvelopeResult.Empty;
        }

        // A single-component mixture is handed over whole to the sweep calculator's pure-component
        // path.
        if (TemperatureSweepEnvelopeCalculator.IsSingleComponent(mixture))
        {
            return TemperatureSweepEnvelopeCalculator.PureComponent(eos, mixture, options);
        }

        // Example: component Tc values of 190 and 370 give tLow = max(Tmin, 95) and tHigh = 425.5.
        var tLow = ApplicableTmin(components, options.Tmin);
        var tHigh = ApplicableTmax(components);
        if (tHigh < tLow)
        {
            return PhaseEnvelopeResult.Empty;
        }

        // The boolean result is not used; criticalT stays 0 when nothing usable is found, and
        // every later step reads criticalT <= 0 as "no critical point".
        TryResolveEnvelopeCritical(eos, mixture, options.CriticalPointSolver, out var criticalT, out var criticalP);

        var forcedNodes = new List<double>();
        if (criticalT > 0.0)
        {
            forcedNodes.Add(criticalT);
        }

        // A non-positive start pressure becomes a floor of 0, so no pressures are dropped for
        // being too low.
        var pStart = options.Pstart > 0.0 ? options.Pstart : 0.0;
        var temperatures = BuildTemperatureGrid(tLow, tHigh, forcedNodes, CoarseStep, FineStep, RefineWindow);
        // One Saturation object is shared by the first pass, the refinement pass, the pinch probe
        // and the fill toward the critical point.
        var saturation = new Saturation(eos, mixture)
        {
            MaxIterations = BubbleIterations,
            EdgeWidth = 1e-7,
        };

        // Keys are the exact grid temperatures, so a temperature already present is never solved
        // again by a later pass.
        var bubbleByT = new Dictionary<double, double>();
        // Dew pressures at one temperature are two distinct boundaries of the 2-phase window; keep them in
        // separate maps (lower = the low-pressure edge, upper = the high-pressure edge).
        var lowerDewByT = new Dictionary<double, double>();
        var upperDewByT = new Dictionary<double, double>();

        // Bubble and dew failures go to separate collectors, which become the two reports attached
        // to the result.
        var bubbleGaps = new SampledBranchGaps();
        var dewGaps = new SampledBranchGaps();
        Sample(saturation, eos, mixture, temperatures, options.Pmax, pStart, criticalT,
            bubbleByT, lowerDewByT, upperDewByT, bubbleGaps, dewGaps);

        // Second pass: refine the grid around the cricondenbar and cricondentherm samples and solve the
        // temperatures the first pass did not cover.
        if (TrySpecialTemperatures(bubbleByT, lowerDewByT, upperDewByT,
            out var tCricondenbar, out var tCricondentherm))
        {
            // The refinement grid forces fine windows around the critical temperature, the
            // highest-pressure sample and the hottest sample.
            var refined = new List<double>(forcedNodes) { tCricondenbar, tCricondentherm };
            // Only temperatures that the first pass did not already sample (within tolerance) are
            // solved in the second pass.
            var refineTemps = BuildTemperatureGrid(tLow, tHigh, refined, CoarseStep, FineStep, RefineWindow)
                .Where(t => temperatures.All(existing => Math.Abs(existing - t) > AbscissaTolerance)).ToArray();
            if (refineTemps.Length > 0)
            {
                Sample(saturation, eos, mixture, refineTemps, options.Pmax, pStart, criticalT,
                    bubbleByT, lowerDewByT, upperDewByT, bubbleGaps, dewGaps);
            }

            // Probe the hot end of the dew window once, where the two dew edges may still pinch together.
            if (TryDewPinch(saturation, lowerDewByT, upperDewByT, tHigh, options.Pmax, pStart, out var tPinch))
            {
                // The pinch temperature is sampled like any other node, so its edges and bubble go
                // into the same dictionaries.
                Sample(saturation, eos, mixture, new[] { tPinch }, options.Pmax, pStart, criticalT,
                    bubbleByT, lowerDewByT, upperDewByT, bubbleGaps, dewGaps);
            }
        }

        // Without a resolved critical point no real bubble node can exceed the dew cap.
        if (criticalT <= 0.0)
        {
            // Bubble pressures more than 5% above the highest dew pressure are removed.
            DropBubblesAboveDewCap(bubbleByT, lowerDewByT, upperDewByT);
        }

        // Does nothing when criticalT is 0 or no bubble node exists.
        FillBubbleTowardCritical(saturation, bubbleByT, lowerDewByT, upperDewByT, criticalT, options.Pmax, pStart, bubbleGaps);

        // With no critical point every temperature counts as below critical.
        bool BelowCritical(double t) => criticalT <= 0.0 || t <= criticalT + AbscissaTolerance;

        var bubbleDropped = new List<double>();
        var lowerDewDropped = new List<double>();
        var upperDewDropped = new List<double>();
        // Points below the start pressure are dropped before stitching, so they are neither
        // stitched nor reported as discontinuous.
        var lowerDew = AboveFloor(lowerDewByT, pStart);
        var upperDew = AboveFloor(upperDewByT, pStart);
        var bubbleJumps = new List<(double FromT, double ToT)>();
        // The bubble limb is stitched in ascending temperature, with a stability check allowing a
        // discontinuous step onto a node that is stable above its bubble pressure.
        var bubble = StitchContinuous(AboveFloor(bubbleByT, pStart), false, bubbleDropped,
            (t, p) => StableAboveBubble(eos, mixture, t, p), bubbleJumps);
        var dew = AssembleDewPath(lowerDew, upperDew, lowerDewDropped, upperDewDropped);

        // Only jumps that land at or below the critical temperature are reported.
        foreach (var (fromT, toT) in bubbleJumps.Where(j => BelowCritical(j.ToT)))
        {
            bubbleGaps.AddJump(fromT, toT);
        }

        foreach (var dt in bubbleDropped.Where(BelowCritical))
        {
            bubbleGaps.Add(dt, "outside the continuity band");
        }

        var stitchedSet = bubble.Select(p => p.T).ToHashSet();
        // The report counts the distinct stitched bubble temperatures at or below critical and
        // checks gap temperatures against all stitched ones.
        var bubbleReport = bubbleGaps.Report("Bubble", stitchedSet.Count(BelowCritical), stitchedSet.Contains);

        // Kept dew temperatures are those that survived stitching on each edge.
        var keptLower = lowerDew.Keys.Except(lowerDewDropped).ToHashSet();
        var keptUpper = upperDew.Keys.Except(upperDewDropped).ToHashSet();
        foreach (var dt in lowerDewDropped)
        {
            dewGaps.Add(dt, "outside the continuity band");
        }

        foreach (var dt in upperDewDropped)
        {
            // An upper-dew drop is reported only when there is no critical point, no lower dew was
            // kept, or it lies no more than 1 °C below the critical temperature (or above it).
            if (criticalT <= 0.0 || keptLower.Count == 0 || dt >= criticalT - 1.0)
            {
                dewGaps.Add(dt, "outside the continuity band");
            }
        }

        // The dew report's count is the number of kept lower-edge nodes; a gap temperature counts
        // as covered if either edge kept it.
        var dewReport = dewGaps.Report("Dew", keptLower.Count, t => keptLower.Contains(t) || keptUpper.Contains(t));

        // Trimming runs first so that the critical join is judged against limb ends that do not
        // extend past the critical temperature.
        TrimPastCritical(bubble, dew, criticalT);
        CloseDomeAtCritical(bubble, dew, criticalT, criticalP);

        var all = bubble.Concat(dew).ToList();
        if (all.Count == 0)
        {
            return SampledBranchGaps.Annotate(PhaseEnvelopeResult.Empty, bubbleReport, dewReport);
        }

        // OrderByDescending is stable, so on a tie the bubble point comes before the dew point.
        var cricondenbar = all.OrderByDescending(p => p.P).First();
        var cricondentherm = all.OrderByDescending(p => p.T).First();

        (criticalT, criticalP) = SnapCriticalToJoin(bubble, dew, criticalT, criticalP);

        // The reported critical point is the snapped one, which can differ from the solved one
        // when the limb ends lie close together.
        var envelope = new PhaseEnvelopeResult(
            bubble.Select(p => p.T).ToArray(),
            bubble.Select(p => p.P).ToArray(),
            dew.Select(p => p.T).ToArray(),
            dew.Select(p => p.P).ToArray(),
            cricondenbar.T,
            cricondenbar.P,
            cricondentherm.T,
            cricondentherm.P,
            criticalT,
            criticalP);
        return SampledBranchGaps.Annotate(envelope, bubbleReport, dewReport);
    }

    /// <summary>
    /// Multiplies the lowest component Tc by 0.5; the caller-supplied Tmin wins whenever it is
    /// higher.
    /// </summary>
    internal static double ApplicableTmin(IReadOnlyList<Component> components, double tmin) =>
        Math.Max(tmin, components.Min(c => c.Tc) * 0.5);

    /// <summary>
    /// Example: a highest Tc of 370 gives 425.5.
    /// </summary>
    internal static double ApplicableTmax(IReadOnlyList<Component> components) =>
        components.Max(c => c.Tc) * 1.15;

    /// <summary>
    /// Solves one pass over the given temperatures and adds to the shared dictionaries. The bubble
    /// pressure goes into bubbleByT only at or below the critical temperature; the lower dew edge
    /// is stored at every temperature and the upper edge only above it. Failures are recorded in
    /// the gap collectors.
    /// </summary>
    private void Sample(
        Saturation saturation,
        CubicEoS eos,
        Mixture mixture,
        IEnumerable<double> temperatures,
        double pMax,
        double pMin,
        double criticalT,
        Dictionary<double, double> bubbleByT,
        Dictionary<double, double> lowerDewByT,
        Dictionary<double, double> upperDewByT,
        SampledBranchGaps bubbleGaps,
        SampledBranchGaps dewGaps)
    {
        // The bubble solve at each temperature is seeded by the last accepted bubble pressure below it.
        var bubbleSeed = 0.0;
        // Ascending order lets each accepted bubble pressure seed the next, hotter solve.
        foreach (var T in temperatures.OrderBy(t => t))
        {
            // Within RefineWindow below the critical temperature (or anywhere above it), solved
            // bubble pressures must also pass ConfirmedBubble.
            var nearCritical = criticalT > 0.0 && T >= criticalT - RefineWindow;
            // The seed is loaded from earlier passes only while it is zero; PreviousBelow returns
            // 0 when no lower bubble exists.
            if (bubbleSeed == 0.0)
            {
                bubbleSeed = PreviousBelow(bubbleByT, T);
            }

            var seed = bubbleSeed;
            SaturationResult? bubble = null;
            var bubbleAdd = AddResult.NotTried;
            var windowAdd = AddResult.NotTried;
            var belowCritical = criticalT <= 0.0 || T <= criticalT + AbscissaTolerance;
            if (!belowCritical)
            {
                // Above the critical temperature no bubble solve is attempted; the placeholder has
                // a NaN pressure and is passed to the dew-edge solve instead.
                bubble = NoBubble(T);
            }
            else
            {
                // The lambda stores the raw solve result in bubble for the dew-edge call. When T
                // is already present, TryAdd returns without calling it and bubble stays null.
                bubbleAdd = TryAdd(bubbleByT, T, () =>
                {
                    var result = saturation.BubbleP(T, seed);
                    bubble = result;
                    return result;
                }, eos, mixture, pMax, pMin, nearCritical);
                if (bubbleByT.TryGetValue(T, out var solved))
                {
                    bubbleSeed = solved;
                }
            }

            try
            {
                // When no dew edges are found the temperature is skipped without recording a gap.
                if (!saturation.TryDewEdges(T, out var lowerEdge, out var upperEdge, out var windowHigh, bubble))
                {
                    continue;
                }

                AcceptEdge(lowerDewByT, T, lowerEdge, pMax, pMin);
                // The upper edge is kept only above the critical temperature, where no bubble
                // branch is sampled.
                if (upperEdge > 0.0 && !belowCritical)
                {
                    AcceptEdge(upperDewByT, T, upperEdge, pMax, pMin);
                }

                // Where the bubble solve gave nothing, the upper edge of the two-phase window stands in for it.
                if (belowCritical && windowHigh > 0.0 && !bubbleByT.ContainsKey(T))
                {
                    windowAdd = TryAdd(bubbleByT, T, () => SyntheticBubble(T, windowHigh), eos, mixture, pMax, pMin, false);
                }
                else if (!bubbleByT.ContainsKey(T) && upperEdge == 0.0 && windowHigh > 0.0)
                {
                    // This branch can only be reached above the critical temperature (the first
                    // branch takes every below-critical case with a window); there the window top
                    // is stored as a bubble when no upper dew edge was found.
                    TryAdd(bubbleByT, T, () => SyntheticBubble(T, windowHigh), eos, mixture, pMax, pMin, nearCritical);
                }

                if (bubbleByT.TryGetValue(T, out var kept))
                {
                    bubbleSeed = kept;
                }

                if (belowCritical && !bubbleByT.ContainsKey(T) &&
                    bubbleAdd.Kind == AddKind.Failed && windowAdd.Kind != AddKind.Skipped)
                {
                    bubbleGaps.Add(T, bubbleAdd.Cause);
                }
            }
            catch (Exception e) when (e is ArgumentException or ArithmeticException)
            {
                // An exception from the dew-edge solve is recorded as a dew gap, and the loop
                // continues with the next temperature.
                dewGaps.Add(T, SampledBranchGaps.Cause(e));
            }
        }
    }

    /// <summary>
    /// The result has a NaN pressure and is marked not converged.
    /// </summary>
    private static SaturationResult NoBubble(double T) =>
        new(T, double.NaN, Array.Empty<double>(), Array.Empty<double>(), Array.Empty<double>(), false, 0, SaturationBranch.Unknown);

    /// <summary>
    /// The result counts as converged only when the pressure is finite and positive, so TryAdd
    /// rejects a zero or NaN window edge as "not converged".
    /// </summary>
    private static SaturationResult SyntheticBubble(double T, double P) =>
        new(T, P, Array.Empty<double>(), Array.Empty<double>(), Array.Empty<double>(), double.IsFinite(P) && P > 0.0, 0, SaturationBranch.Single);

    /// <summary>
    /// The first value stored for a temperature wins; non-finite values, values below the floor and
    /// values at or above 95% of Pmax are ignored.
    /// </summary>
    private static void AcceptEdge(Dictionary<double, double> dest, double T, double P, double pMax, double pMin)
    {
        if (dest.ContainsKey(T) || !double.IsFinite(P) || P < pMin || P <= 0.0 || P >= pMax * PmaxRunawayFraction)
        {
            return;
        }

        dest[T] = P;
    }

    /// <summary>
    /// Solves and stores one bubble pressure. Kept means stored or already present, Skipped means
    /// out of range or not confirmed, and Failed carries the cause of a non-converged solve or a
    /// caught exception.
    /// </summary>
    private static AddResult TryAdd(
        Dictionary<double, double> dest,
        double T,
        Func<SaturationResult> solve,
        CubicEoS eos,
        Mixture mixture,
        double pMax,
        double pMin,
        bool confirmBubble)
    {
        if (dest.ContainsKey(T))
        {
            // The solve delegate is not called in this case.
            return AddResult.Kept;
        }

        try
        {
            var r = solve();
            if (!r.Converged || !double.IsFinite(r.P) || r.P <= 0.0)
            {
                return AddResult.Failed("not converged");
            }

            // A pressure below the floor is a deliberate skip, not a failure, so Sample records no
            // gap for it.
            if (r.P < pMin)
            {
                return AddResult.Skipped;
            }

            if (r.P >= pMax * PmaxRunawayFraction)
            {
                return AddResult.Skipped;
            }

            // Only when confirmation is asked for: the two-flash check must show two phases just
            // below and liquid just above.
            if (confirmBubble && !ConfirmedBubble(eos, mixture, T, r.P, pMax))
            {
                return AddResult.Skipped;
            }

            dest[T] = r.P;
            return AddResult.Kept;
        }
        catch (Exception e) when (e is ArgumentException or ArithmeticException)
        {
            return AddResult.Failed(SampledBranchGaps.Cause(e));
        }
    }

    /// <summary>
    /// Stitches the lower dew edge (ascending in temperature) and the upper dew edge (walked back down from
    /// its hottest node) into one dew path.
    /// </summary>
    internal static List<(double T, double P)> AssembleDewPath(
        IReadOnlyDictionary<double, double> lowerDew,
        IReadOnlyDictionary<double, double> upperDew,
        ICollection<double>? lowerDropped = null,
        ICollection<double>? upperDropped = null)
    {
        // The lower edge is stitched coldest-first and the upper edge hottest-first; both lists
        // come back ascending.
        var lower = StitchContinuous(lowerDew, false, lowerDropped);
        var upper = StitchContinuous(upperDew, true, upperDropped);
        if (upper.Count == 0)
        {
            return lower;
        }

        if (lower.Count == 0)
        {
            return upper;
        }

        // Because upper is ascending, its last element is its hottest node.
        var upperEnd = upper[^1];
        // If no lower node matches the hottest upper temperature, the whole lower edge is used.
        var cut = lower.Count - 1;
        // The search runs from the hot end so that the lower path is cut at the hottest match.
        for (var i = lower.Count - 1; i >= 0; i--)
        {
            if (Math.Abs(lower[i].T - upperEnd.T) <= AbscissaTolerance)
            {
                cut = i;
                break;
            }
        }

        var path = new List<(double T, double P)>(cut + 1 + upper.Count);
        for (var i = 0; i <= cut; i++)
        {
            path.Add(lower[i]);
        }

        // The upper edge is appended from hot to cold so the path turns back. Example: lower 200,
        // 210, 220 and upper 210, 220 give 200, 210, 220 and then 210, the duplicate 220 being
        // skipped.
        for (var i = upper.Count - 1; i >= 0; i--)
        {
            var point = upper[i];
            if (path.Count > 0 && Math.Abs(path[^1].T - point.T) <= AbscissaTolerance)
            {
                continue;
            }

            path.Add(point);
        }

        return path;
    }

    /// <summary>
    /// Walks <paramref name="raw"/> in temperature order and keeps each node whose pressure is continuous
    /// with the last kept one. A discontinuous node is still kept when the last kept node is unstable above
    /// and the new one is stable above; that step is then reported in <paramref name="jumps"/>.
    /// </summary>
    internal static List<(double T, double P)> StitchContinuous(
        IReadOnlyDictionary<double, double> raw,
        bool descending,
        ICollection<double>? dropped = null,
        Func<double, double, bool>? stableAbove = null,
        ICollection<(double FromT, double ToT)>? jumps = null)
    {
        // Descending order lets continuity run from the hot end; the result is reversed at the
        // end.
        var ordered = descending ? raw.OrderByDescending(p => p.Key) : raw.OrderBy(p => p.Key);
        var result = new List<(double T, double P)>();
        // A lastP of 0 makes the first node always continuous.
        var lastT = 0.0;
        var lastP = 0.0;
        bool? lastStable = null;
        foreach (var (t, p) in ordered)
        {
            if (IsContinuous(lastP, p))
            {
                result.Add((t, p));
                // The cached stability belongs to the previous kept node, so it is cleared when
                // that node changes.
                lastStable = null;
                lastP = p;
                lastT = t;
                continue;
            }

            if (stableAbove is not null)
            {
                // The stability of the last kept node is evaluated at most once, however many
                // discontinuous candidates follow it.
                lastStable ??= stableAbove(lastT, lastP);
                // Example: a kept node at 20 that is unstable above, followed by a node at 70 that
                // is stable above, is kept and recorded as a jump.
                if (!lastStable.Value && stableAbove(t, p))
                {
                    jumps?.Add((lastT, t));
                    result.Add((t, p));
                    lastStable = true;
                    lastP = p;
                    lastT = t;
                    continue;
                }
            }

            // Each rejected temperature is reported, and the last kept node stays the reference
            // for the next candidate.
            dropped?.Add(t);
        }

        if (descending)
        {
            result.Reverse();
        }

        return result;
    }

    /// <summary>
    /// A previous pressure of 0 means "no predecessor", and the band is exclusive at both ends.
    /// </summary>
    internal static bool IsContinuous(double previousP, double candidateP) =>
        previousP == 0.0 || (candidateP > previousP * ContinuityLo && candidateP < previousP * ContinuityHi);

    /// <summary>
    /// Flashes 2% below and 2% above the candidate; it is confirmed only if the lower one is
    /// two-phase and the upper one is liquid. A caught solver exception counts as not confirmed.
    /// </summary>
    private static bool ConfirmedBubble(CubicEoS eos, Mixture mixture, double T, double P, double pMax)
    {
        try
        {
            // Example: P = 50 gives probes at 49 and 51; the lower probe never goes under 1 and
            // the upper never above Pmax.
            var pBelow = Math.Max(P * 0.98, 1.0);
            var pAbove = Math.Min(P * 1.02, pMax);
            // The window can collapse when P is tiny or close to Pmax, and such a candidate is
            // rejected.
            if (pAbove <= pBelow)
            {
                return false;
            }

            var below = FlashCalculator.CalculateDefault(eos, mixture, T, pBelow, FlashOptions.TwoPhase);
            var above = FlashCalculator.CalculateDefault(eos, mixture, T, pAbove, FlashOptions.TwoPhase);
            return below.IsTwoPhase && above.IsLiquid;
        }
        catch (Exception e) when (e is ArgumentException or ArithmeticException)
        {
            return false;
        }
    }

    /// <summary>
    /// Tests stability 1% above the given pressure; a caught solver exception is treated as stable.
    /// </summary>
    private static bool StableAboveBubble(CubicEoS eos, Mixture mixture, double T, double P)
    {
        try
        {
            return MichelsenStability.IsStable(eos, mixture, T, P * (1.0 + AboveBubbleProbe), 1e-10, 1e-10, 1e-10, BubbleIterations);
        }
        catch (Exception e) when (e is ArgumentException or ArithmeticException)
        {
            return true;
        }
    }

    /// <summary>
    /// Bisects above the hottest sampled dew temperature (up to 5 °C, bounded by <paramref name="tHigh"/>)
    /// for the highest temperature at which the dew edges can still be solved.
    /// </summary>
    internal static bool TryDewPinch(
        Saturation saturation,
        Dictionary<double, double> lowerDewByT,
        Dictionary<double, double> upperDewByT,
        double tHigh,
        double pMax,
        double pMin,
        out double tPinch)
    {
        tPinch = 0.0;
        if (lowerDewByT.Count == 0 && upperDewByT.Count == 0)
        {
            return false;
        }

        // The hottest temperature on either dew edge is the start of the search.
        var tLast = Math.Max(
            lowerDewByT.Count > 0 ? lowerDewByT.Keys.Max() : double.NegativeInfinity,
            upperDewByT.Count > 0 ? upperDewByT.Keys.Max() : double.NegativeInfinity);
        if (!double.IsFinite(tLast) || tLast >= tHigh - AbscissaTolerance)
        {
            return false;
        }

        // Probes only when both edges exist at that temperature and the upper edge is more than 5%
        // above the lower one, that is when the window is still open.
        if (!lowerDewByT.TryGetValue(tLast, out var lowerP) ||
            !upperDewByT.TryGetValue(tLast, out var upperP) ||
            upperP <= lowerP * 1.05)
        {
            return false;
        }

        var lo = tLast;
        // Example: tLast 300 and tHigh 302 bracket the search in [300, 302].
        var hi = Math.Min(tLast + 5.0, tHigh);
        // 24 halvings of a 5 °C bracket shrink it to about 3e-7 °C.
        for (var i = 0; i < 24; i++)
        {
            var mid = 0.5 * (lo + hi);
            try
            {
                // A solvable midpoint moves the lower bound up; the search goes on while the edges
                // stay more than 5% apart and stops once they have closed.
                if (saturation.TryDewEdges(mid, out var lowerEdge, out var upperEdge) &&
                    lowerEdge >= pMin && lowerEdge < pMax * PmaxRunawayFraction)
                {
                    lo = mid;
                    if (upperEdge > lowerEdge * 1.05)
                    {
                        continue;
                    }

                    break;
                }

                // No solution, or a lower edge outside the pressure range, moves the upper bound
                // down.
                hi = mid;
            }
            catch (Exception e) when (e is ArgumentException or ArithmeticException)
            {
                hi = mid;
            }
        }

        // If the lower bound never moved, no hotter solvable temperature was found.
        if (lo - tLast <= AbscissaTolerance)
        {
            return false;
        }

        tPinch = lo;
        return true;
    }

    /// <summary>
    /// Picks the temperature of the highest pressure over all three dictionaries and the highest
    /// temperature present; with strict comparisons the first maximum met in bubble, lower-dew,
    /// upper-dew order wins a tie.
    /// </summary>
    private static bool TrySpecialTemperatures(
        Dictionary<double, double> bubbleByT,
        Dictionary<double, double> lowerDewByT,
        Dictionary<double, double> upperDewByT,
        out double tCricondenbar,
        out double tCricondentherm)
    {
        tCricondenbar = 0.0;
        tCricondentherm = 0.0;
        if (bubbleByT.Count == 0 && lowerDewByT.Count == 0 && upperDewByT.Count == 0)
        {
            return false;
        }

        var pMaxSeen = double.NegativeInfinity;
        var tMaxSeen = double.NegativeInfinity;
        foreach (var (t, p) in bubbleByT.Concat(lowerDewByT).Concat(upperDewByT))
        {
            if (p > pMaxSeen)
            {
                pMaxSeen = p;
                tCricondenbar = t;
            }

            if (t > tMaxSeen)
            {
                tMaxSeen = t;
            }
        }

        tCricondentherm = tMaxSeen;
        return true;
    }

    /// <summary>
    /// Uses the supplied solver unless it is absent or of pseudo-critical kind, in which case the
    /// Heidemann–Khalil solver is used. A supplied solver that fails does not fall back to it.
    /// </summary>
    internal static bool TryResolveEnvelopeCritical(
        CubicEoS eos,
        Mixture mixture,
        ICriticalPointSolver? injected,
        out double criticalT,
        out double criticalP)
    {
        criticalT = 0.0;
        criticalP = 0.0;
        if (injected is not null && injected.Kind != EnvelopeCriticalPoint.CriticalPointKind.PseudoCritical)
        {
            var result = injected.Calculate(eos, mixture);
            if (result.Converged && IsUsableCritical(result.Tc, result.Pc))
            {
                criticalT = result.Tc;
                criticalP = result.Pc;
                return true;
            }

            return false;
        }

        var solved = new EnvelopeCriticalPoint.HeidemannKhalilCriticalPointSolver().Calculate(eos, mixture);
        if (solved.Converged && IsUsableCritical(solved.Tc, solved.Pc))
        {
            criticalT = solved.Tc;
            criticalP = solved.Pc;
            return true;
        }

        return false;
    }

    /// <summary>
    /// When the two limb ends lie close together, the critical point is taken as their midpoint.
    /// </summary>
    internal static (double T, double P) SnapCriticalToJoin(
        IReadOnlyList<(double T, double P)> bubble,
        IReadOnlyList<(double T, double P)> dew,
        double criticalT,
        double criticalP)
    {
        // With either limb empty the given critical point is returned unchanged.
        if (bubble.Count == 0 || dew.Count == 0)
        {
            return (criticalT, criticalP);
        }

        var bubbleEnd = bubble[^1];
        var dewEnd = dew[^1];
        var deltaT = Math.Abs(bubbleEnd.T - dewEnd.T);
        var scale = Math.Max(Math.Max(bubbleEnd.P, dewEnd.P), 1.0);
        var deltaPRel = Math.Abs(bubbleEnd.P - dewEnd.P) / scale;
        // Example: ends at (230, 50) and (236, 56) give deltaT 6 and deltaPRel 6/56 ≈ 0.107, so
        // the critical point becomes (233, 53).
        if (deltaT <= 15.0 && deltaPRel <= 0.25)
        {
            return (0.5 * (bubbleEnd.T + dewEnd.T), 0.5 * (bubbleEnd.P + dewEnd.P));
        }

        return (criticalT, criticalP);
    }

    /// <summary>
    /// Removes bubble points above the critical temperature, and dew points after the hottest dew
    /// node that lie more than 1 °C below it.
    /// </summary>
    internal static void TrimPastCritical(List<(double T, double P)> bubble, List<(double T, double P)> dew, double criticalT)
    {
        if (criticalT <= 0.0)
        {
            return;
        }

        // At least one bubble point is always kept.
        while (bubble.Count > 1 && bubble[^1].T > criticalT + AbscissaTolerance)
        {
            bubble.RemoveAt(bubble.Count - 1);
        }

        // With >=, the last of several equally hot dew points is taken as the hottest.
        var hottest = 0;
        for (var i = 1; i < dew.Count; i++)
        {
            if (dew[i].T >= dew[hottest].T)
            {
                hottest = i;
            }
        }

        // Only the cold tail that follows the hottest point is trimmed; points between the hottest
        // and within 1 °C below critical stay.
        while (dew.Count > hottest + 1 && dew[^1].T < criticalT - 1.0)
        {
            dew.RemoveAt(dew.Count - 1);
        }
    }

    /// <summary>
    /// Appends the critical point to each limb whose end lies close enough to it; nothing happens
    /// without a usable critical point or with an empty limb.
    /// </summary>
    internal static void CloseDomeAtCritical(List<(double T, double P)> bubble, List<(double T, double P)> dew, double criticalT, double criticalP)
    {
        if (!IsUsableCritical(criticalT, criticalP) || bubble.Count == 0 || dew.Count == 0)
        {
            return;
        }

        AppendJoinIfNear(bubble, criticalT, criticalP);
        AppendJoinIfNear(dew, criticalT, criticalP);
    }

    /// <summary>
    /// Example: end (227, 48) and critical (231, 52) give deltaT 4 ≤ 8 and 4/52 ≈ 0.077 ≤ 0.12, so
    /// the point is appended.
    /// </summary>
    private static void AppendJoinIfNear(List<(double T, double P)> limb, double t, double p)
    {
        var end = limb[^1];
        // An end already at the critical temperature and within 2% of its pressure counts as the
        // join itself.
        if (Math.Abs(end.T - t) <= AbscissaTolerance && Math.Abs(end.P - p) / Math.Max(p, 1.0) <= 0.02)
        {
            return;
        }

        if (Math.Abs(end.T - t) > JoinAppendMaxDeltaT)
        {
            return;
        }

        if (Math.Abs(end.P - p) / Math.Max(Math.Max(end.P, p), 1.0) > JoinAppendMaxDeltaPRel)
        {
            return;
        }

        limb.Add((t, p));
    }

    /// <summary>
    /// Non-positive values are rejected as well, matching the zero sentinel used for "no critical
    /// point".
    /// </summary>
    private static bool IsUsableCritical(double t, double p) =>
        double.IsFinite(t) && double.IsFinite(p) && t > 0.0 && p > 0.0;

    /// <summary>
    /// Same rule as AcceptEdge and TryAdd: at or above the floor, positive, and under 95% of Pmax.
    /// </summary>
    private static bool IsUsablePressure(double p, double pMin, double pMax) =>
        double.IsFinite(p) && p >= pMin && p > 0.0 && p < pMax * PmaxRunawayFraction;

    /// <summary>
    /// Extends the bubble branch from its hottest sample toward the critical temperature on a 1 °C grid,
    /// using the two-phase window edge or, failing that, a seeded bubble-point solve.
    /// </summary>
    private static void FillBubbleTowardCritical(
        Saturation saturation,
        Dictionary<double, double> bubbleByT,
        Dictionary<double, double> lowerDewByT,
        Dictionary<double, double> upperDewByT,
        double criticalT,
        double pMax,
        double pMin,
        SampledBranchGaps bubbleGaps)
    {
        // Needs both a critical temperature and at least one bubble node to start from.
        if (criticalT <= 0.0 || bubbleByT.Count == 0)
        {
            return;
        }

        // The highest pressure on either dew edge caps the filled bubble pressures at 105% of it.
        var dewCap = 0.0;
        foreach (var p in lowerDewByT.Values.Concat(upperDewByT.Values))
        {
            dewCap = Math.Max(dewCap, p);
        }

        if (dewCap <= 0.0)
        {
            return;
        }

        var tLast = bubbleByT.Keys.Max();
        var pLast = bubbleByT[tLast];
        // A hottest bubble node within 1 °C of the critical temperature leaves nothing to fill.
        if (criticalT - tLast <= 1.0)
        {
            return;
        }

        // A zero refine window gives integer steps plus the critical temperature. Example: tLast
        // 225 and critical 231.4 give 226 to 231 and 231.4, 225 being skipped below.
        foreach (var t in BuildTemperatureGrid(tLast, criticalT, new[] { criticalT }, 1.0, 1.0, 0.0))
        {
            if (t <= tLast)
            {
                continue;
            }

            try
            {
                var filled = 0.0;
                // The window top is tried first; it must be in range, under the dew cap and
                // continuous with the last filled pressure.
                if (saturation.TryTwoPhaseWindow(t, out _, out var windowHigh, false) &&
                    IsUsablePressure(windowHigh, pMin, pMax) &&
                    windowHigh <= dewCap * 1.05 &&
                    IsContinuous(pLast, windowHigh))
                {
                    filled = windowHigh;
                }
                else
                {
                    // Only if the window edge is unusable is a bubble solve seeded with the last
                    // pressure run, under the same checks.
                    var result = saturation.BubbleP(t, pLast);
                    if (result.Converged &&
                        IsUsablePressure(result.P, pMin, pMax) &&
                        result.P <= dewCap * 1.05 &&
                        IsContinuous(pLast, result.P))
                    {
                        filled = result.P;
                    }
                }

                // An unusable temperature is skipped without a gap, and the next one is still
                // judged against the unchanged last pressure.
                if (filled <= 0.0)
                {
                    continue;
                }

                bubbleByT[t] = filled;
                pLast = filled;
            }
            catch (Exception e) when (e is ArgumentException or ArithmeticException)
            {
                // Only caught exceptions are recorded as bubble gaps.
                bubbleGaps.Add(t, SampledBranchGaps.Cause(e));
            }
        }
    }

    private static void DropBubblesAboveDewCap(
        Dictionary<double, double> bubbleByT,
        Dictionary<double, double> lowerDewByT,
        Dictionary<double, double> upperDewByT)
    {
        var dewCap = 0.0;
        foreach (var p in lowerDewByT.Values.Concat(upperDewByT.Values))
        {
            dewCap = Math.Max(dewCap, p);
        }

        if (dewCap <= 0.0)
        {
            return;
        }

        var limit = dewCap * 1.05;
        // The keys are copied to an array first because removing from a dictionary while
        // enumerating it throws.
        foreach (var t in bubbleByT.Keys.Where(t => bubbleByT[t] > limit).ToArray())
        {
            bubbleByT.Remove(t);
        }
    }

    /// <summary>
    /// Returns the pressure at the hottest temperature strictly below T, or 0 when there is none.
    /// </summary>
    private static double PreviousBelow(Dictionary<double, double> byT, double T)
    {
        var bestT = double.NegativeInfinity;
        var bestP = 0.0;
        foreach (var (t, p) in byT)
        {
            if (t < T && t > bestT)
            {
                bestT = t;
                bestP = p;
            }
        }

        return bestP;
    }

    /// <summary>
    /// The floor is inclusive, and the input is not modified.
    /// </summary>
    private static Dictionary<double, double> AboveFloor(IReadOnlyDictionary<double, double> raw, double pMin)
    {
        var result = new Dictionary<double, double>();
        foreach (var (t, p) in raw)
        {
            if (p >= pMin)
            {
                result[t] = p;
            }
        }

        return result;
    }

    /// <summary>
    /// Adds a round-number grid over <c>[tLow, tHigh]</c> stepped by <paramref name="step"/> (every multiple
    /// of <paramref name="step"/> inside the window) to <paramref name="dest"/>. A non-positive
    /// <paramref name="step"/> or an inverted window adds nothing.
    /// </summary>
    internal static void AddRoundSteps(SortedSet<double> dest, double tLow, double tHigh, double step)
    {
        if (step <= 0.0 || tHigh < tLow)
        {
            return;
        }

        // The 1e-12 nudge absorbs rounding, so a bound such as 215/5 that lands a hair above 43
        // still yields 43, not 44.
        var first = (int)Math.Ceiling(tLow / step - 1e-12);
        var last = (int)Math.Floor(tHigh / step + 1e-12);
        for (var k = first; k <= last; k++)
        {
            // Example: step 5 and k 43 to 47 add 215 through 235.
            dest.Add(k * step);
        }
    }

    /// <summary>
    /// Each node is compared with the last kept one, so a run of values within tolerance collapses
    /// onto its lowest member.
    /// </summary>
    private static IReadOnlyList<double> Dedup(SortedSet<double> temps)
    {
        var result = new List<double>(temps.Count);
        foreach (var t in temps)
        {
            if (result.Count == 0 || t - result[^1] > AbscissaTolerance)
            {
                result.Add(t);
            }
        }

        return result;
    }

    public RoundGridEnvelopeCalculator() { }

    /// <summary>
    /// Outcome of TryAdd, with the failure cause used for gap reports; the cause is empty for the
    /// non-failure cases.
    /// </summary>
    private readonly record struct AddResult(AddKind Kind, string Cause)
    {
        public static AddResult Failed(string cause) => new(AddKind.Failed, cause);

        public static AddResult NotTried { get; } = new(AddKind.NotTried, string.Empty);

        public static AddResult Kept { get; } = new(AddKind.Kept, string.Empty);

        public static AddResult Skipped { get; } = new(AddKind.Skipped, string.Empty);
    }

    /// <summary>
    /// NotTried marks a temperature where no bubble add was attempted, which keeps the gap check in
    /// Sample from counting it.
    /// </summary>
    private enum AddKind
    {
        NotTried = 0,
        Kept = 1,
        Skipped = 2,
        Failed = 3,
    }
}
