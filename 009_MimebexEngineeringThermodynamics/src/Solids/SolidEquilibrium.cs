using System;
using System.Collections.Immutable;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Helmholtz;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// The thermodynamic equilibrium of a fluid with its solid phases.
/// 
/// <para>
/// The fluid is flashed at a condition, and the solid is checked against the fluid's
/// log fugacities. A solid's margin is non-positive where the solid is present.
/// </para>
/// 
/// <para>
/// Where a water solid is given and present as ice, the component it holds takes the
/// ice's chemical potential before the other solid is checked. An absent phase commits
/// to nothing.
/// </para>
/// </summary>
public sealed class SolidEquilibrium
{
    private const double WarmEnd = 330d;
    private const double ColdEnd = 150d;
    private const double TemperatureStep = 2.5;
    private const double LowPressure = 1000d;
    private const double HighPressure = 1e8;
    private const int StepsPerDecade = 32;

    private readonly HelmholtzFlash _flash;
    private readonly ISolidPhaseModel _solid;
    private readonly ISolidPhaseModel? _waterSolid;

    /// <summary>
    /// Creates the equilibrium for a fluid and the solid phases its components can freeze into.
    /// Every component carries one stoichiometric order, whatever phases it can form.
    /// </summary>
    public SolidEquilibrium(HelmholtzEoS eos, ISolidPhaseModel solid)
    {
        ArgumentNullException.ThrowIfNull(eos);
        ArgumentNullException.ThrowIfNull(solid);
        CheckComponents(eos, solid, null);
        _flash = new HelmholtzFlash(eos, FlashOptions.TwoPhase);
        _solid = solid;
    }

    /// <summary>
    /// Creates the equilibrium with the solid a water fluid forms.
    ///
    /// <para>
    /// Where no condition is established for it, the fluid keeps its own state.
    /// </para>
    /// </summary>
    public SolidEquilibrium(HelmholtzEoS eos, ISolidPhaseModel solid, ISolidPhaseModel waterSolid)
    {
        ArgumentNullException.ThrowIfNull(eos);
        ArgumentNullException.ThrowIfNull(solid);
        ArgumentNullException.ThrowIfNull(waterSolid);
        CheckComponents(eos, solid, waterSolid);
        _flash = new HelmholtzFlash(eos, FlashOptions.TwoPhase);
        _solid = solid;
        _waterSolid = waterSolid;
    }

    private static void CheckComponents(HelmholtzEoS eos, ISolidPhaseModel solid, ISolidPhaseModel? waterSolid)
    {
        if (eos.Components.Count != solid.Components.Count)
            throw new ArgumentException(
                $"The fluid has {eos.Components.Count} components and the solid {solid.Components.Count}.",
                nameof(solid));
        if (waterSolid != null && eos.Components.Count != waterSolid.Components.Count)
            throw new ArgumentException(
                $"The fluid has {eos.Components.Count} components and the water solid {waterSolid.Components.Count}.",
                nameof(waterSolid));
        for (int c = 0; c < eos.Components.Count; c++)
        {
            var name = eos.Components[c].Name;
            // Names are compared after resolution through the database, so components must line up
            // by index as well as by name.
            if (Resolved(eos.Components[c]) != Resolved(solid.Components[c]))
                throw new ArgumentException(
                    $"Component {c} is {name} in the fluid and {solid.Components[c].Name} in the solid; both take one order.",
                    nameof(solid));
            if (waterSolid != null && Resolved(eos.Components[c]) != Resolved(waterSolid.Components[c]))
                throw new ArgumentException(
                    $"Component {c} is {name} in the fluid and {waterSolid.Components[c].Name} in the water solid; both take one order.",
                    nameof(waterSolid));
        }
    }

    /// <summary>Checks a solid against the fluid at one condition.</summary>
    public SolidAssembly Evaluate(double T, double P, ReadOnlySpan<double> z)
    {
        // The negated comparison also rejects NaN.
        if (!(T > 0d) || !double.IsFinite(T))
            throw new ArgumentOutOfRangeException(nameof(T), T, "Temperature must be positive and finite.");
        if (!(P > 0d) || !double.IsFinite(P))
            throw new ArgumentOutOfRangeException(nameof(P), P, "Pressure must be positive and finite.");
        var feed = Feed(z);

        // A fluid that does not converge to a stable split is a computation gone wrong.
        var fluid = _flash.Calculate(new FlashSpec.TP(T, P), feed);
        // A single evaluation throws here, while a search reports the failure as a
        // FluidNotConverged result.
        if (!fluid.Converged || !_flash.CheckAdditionalPhaseStability(fluid, feed).Item1)
            throw new ConvergenceException(
                $"The fluid at T = {T} K, P = {P} Pa did not converge to a stable split.");
        return Assess(T, P, fluid).Assembly();
    }

    /// <summary>
    /// Finds where a solid forms, lowering the temperature along the isobar from the warmest end.
    /// </summary>
    public SolidFormation TemperatureAt(double P, ReadOnlySpan<double> z)
        => TemperatureAt(P, z, WarmEnd);

    /// <summary>
    /// Finds where a solid forms, lowering the temperature along the isobar from a given one.
    /// The search starts at the cell of the step grid at or below that temperature where the
    /// solid is absent there, and otherwise at the warmest end.
    /// </summary>
    public SolidFormation TemperatureAt(double P, ReadOnlySpan<double> z, double fromTemperature)
    {
        if (!(P > 0d) || !double.IsFinite(P))
            throw new ArgumentOutOfRangeException(nameof(P), P, "Pressure must be positive and finite.");
        if (!(fromTemperature > 0d) || !double.IsFinite(fromTemperature))
            throw new ArgumentOutOfRangeException(nameof(fromTemperature), fromTemperature,
                "The temperature must be positive and finite.");
        var feed = Feed(z);
        if (NoFormer(feed))
            return new(SolidFormationStatus.NoFormer, double.NaN, P, null, null, 0);
        var search = new Search(this, feed);

        // A start within one step of the warm end just uses the warm end.
        if (fromTemperature < WarmEnd - TemperatureStep)
        {
            // This snaps to the step grid below WarmEnd at or above fromTemperature. For example,
            // 301 gives floor(29 / 2.5) = 11 and 330 - 27.5 = 302.5, while 300 gives 300 itself.
            var cell = WarmEnd - Math.Floor((WarmEnd - fromTemperature) / TemperatureStep) * TemperatureStep;
            var at = search.At(cell, P);
            // If that cell has no answer or the solid is already present there, the search starts
            // over from the warm end.
            if (at is { } point && point.Margin > 0d)
                return Walk(search, P, cell, point);
        }
        var warmFull = search.At(WarmEnd, P);
        if (!warmFull.HasValue)
            return search.NotConverged(WarmEnd, P);
        // With the solid already present at the warmest end, there is no crossing to bracket.
        if (warmFull.Value.Margin <= 0d)
            return search.Result(SolidFormationStatus.StableOverRange, WarmEnd, P, warmFull.Value);
        return Walk(search, P, WarmEnd, warmFull.Value);
    }

    /// <summary>Steps down from a cell where the solid is absent until the solid's margin becomes non-positive.</summary>
    private static SolidFormation Walk(Search search, double P, double hot, Point hotPoint)
    {
        const double Tolerance = -1e-9;
        // The small negative tolerance keeps 150 K in the loop if the subtraction leaves T a hair
        // below it.
        for (double T = hot - TemperatureStep; T >= ColdEnd + Tolerance; T -= TemperatureStep)
        {
            var at = search.At(T, P);
            if (!at.HasValue) return search.NotConverged(T, P);
            if (at.Value.Margin <= 0d)
                return search.Solve(T, at.Value, hot, hotPoint, t => (t, P), linear: true);
            hotPoint = at.Value;
            hot = T;
        }
        return search.Result(SolidFormationStatus.NotFormedInRange, ColdEnd, P, hotPoint);
    }

    /// <summary>
    /// Finds where a solid forms, raising the pressure at the temperature in steps even in
    /// the log of the pressure, up to the highest pressure. Starts at the lowest pressure by default.
    /// </summary>
    public SolidFormation PressureAt(double T, ReadOnlySpan<double> z, double fromPressure = LowPressure)
    {
        if (!(T > 0d) || !double.IsFinite(T))
            throw new ArgumentOutOfRangeException(nameof(T), T, "Temperature must be positive and finite.");
        if (!(fromPressure > 0d) || !double.IsFinite(fromPressure))
            throw new ArgumentOutOfRangeException(nameof(fromPressure), fromPressure,
                "The pressure must be positive and finite.");
        var feed = Feed(z);
        if (NoFormer(feed))
            return new(SolidFormationStatus.NoFormer, T, double.NaN, null, null, 0);
        var search = new Search(this, feed);

        var first = search.At(T, fromPressure);
        if (!first.HasValue)
            return search.NotConverged(T, fromPressure);
        // With the solid present at the starting pressure, there is no crossing to bracket.
        if (first.Value.Margin <= 0d)
            return search.Result(SolidFormationStatus.StableOverRange, T, fromPressure, first.Value);

        // The log of the pressure grows by an even share of the range, about a fixed
        // number of steps per decade.
        var logPrevious = Math.Log(fromPressure);
        var previous = first.Value;
        // A start of 1000 Pa gives round(32 * 5) = 160 steps up to 1e8 Pa. A start at or above the
        // highest pressure, or within half a step of it, gives zero or fewer, and no step is
        // taken.
        var last = (int)Math.Round(StepsPerDecade * Math.Log10(HighPressure / fromPressure));
        for (int step = 1; step <= last; step++)
        {
            // Each log pressure is computed from the step count rather than summed, so rounding
            // does not build up and the last step lands on the highest pressure.
            var fine = Math.Log(fromPressure)
                + step * (Math.Log(HighPressure) - Math.Log(fromPressure)) / last;
            var at = search.At(T, Math.Exp(fine));
            if (!at.HasValue) return search.NotConverged(T, Math.Exp(fine));
            if (at.Value.Margin <= 0d)
                return search.Solve(fine, at.Value, logPrevious, previous, p => (T, Math.Exp(p)), linear: false);
            logPrevious = fine;
            previous = at.Value;
        }
        return search.Result(SolidFormationStatus.NotFormedInRange, T, HighPressure, previous);
    }

    #region Internals

    /// <summary>The composition the feed holds, or the error that says how the feed and the solid differ.</summary>
    private double[] Feed(ReadOnlySpan<double> z)
    {
        if (z.Length != _solid.Components.Count)
            throw new ArgumentException(
                $"Composition has {z.Length} values for {_solid.Components.Count} components.", nameof(z));
        return z.ToArray();
    }

    /// <summary>True where the solid models cannot form from this composition.</summary>
    private bool NoFormer(double[] z) => !_solid.CanForm(z);

    /// <summary>The component's name in the database, or its own name where the database has none.</summary>
    private static string Resolved(Component component)
        => ComponentDatabase.TryGet(component.Name, out var c) ? c.Name : component.Name;

    /// <summary>
    /// The natural logs of the fluid's fugacities: the fugacity coefficients times the
    /// phase's own composition and the pressure. A component the phase holds none of
    /// has a log fugacity of negative infinity.
    /// </summary>
    private static double[] LnFugacities(PhaseEquilibrium fluid, double P)
    {
        // In a converged two-phase split the phases share fugacities, so either phase serves; the
        // liquid is used only when there is no vapour.
        var phase = fluid.V > 0d ? fluid.Vapor : fluid.Liquid;
        var x = phase.Mixture.MoleFractionsArray;
        var ln = new double[x.Length];
        for (int c = 0; c < x.Length; c++)
            ln[c] = x[c] > 0d
                ? Math.Log(x[c] * phase.FugacityCoefficients[c] * P)
                : double.NegativeInfinity;
        return ln;
    }

    /// <summary>Reads the fluid, the solids and the margins against one another.</summary>
    private Point Assess(double T, double P, PhaseEquilibrium fluid)
    {
        var ln = LnFugacities(fluid, P);

        // The state the solid is checked against. An ice phase with none of a component
        // commits to nothing.
        SolidPhase wsolid = null;
        var state = ln;
        var water = WaterPhase.Fluid;
        if (_waterSolid != null)
        {
            SolidPhase candidate = null;
            // Without a recorded condition the water solid is left out, and the other solid is
            // checked against the fluid's fugacities.
            try { candidate = _waterSolid.Evaluate(T, P, ln); }
            catch (InvalidOperationException) { }  // no recorded condition: the fluid keeps its state
            if (candidate != null)
            {
                wsolid = candidate;
                var held = HeldComponent(candidate);
                // Only the first component the ice holds is shifted, and only while the ice's
                // margin is non-positive.
                if (held >= 0 && candidate.Margin <= 0d)
                {
                    // Where the ice is present, the component it holds takes the ice's
                    // potential: the fluid's plus the gap. Any other component is untouched.
                    state = (double[])ln.Clone();
                    state[held] = ln[held] + candidate.ChemicalPotentialGaps[held];
                    water = WaterPhase.Ice;
                }
            }
        }
        return new(_solid.Evaluate(T, P, state), wsolid, fluid, water);
    }

    /// <summary>The position the solid holds a nonzero fraction of, or -1 where it holds none.</summary>
    private static int HeldComponent(SolidPhase solid)
    {
        for (int c = 0; c < solid.Composition.Length; c++)
            if (solid.Composition[c] > 0d) return c;
        return -1;
    }

    /// <summary>One condition's phases, and the solid's margin there.</summary>
    private readonly record struct Point(SolidPhase Solid, SolidPhase WaterSolid,
        PhaseEquilibrium Fluid, WaterPhase Water)
    {
        public double Margin => Solid.Margin;

        public SolidAssembly Assembly()
        {
            var members = ImmutableArray.CreateBuilder<SolidAssemblyMember>();
            members.Add(new(Solid.Form, Solid.Margin, Solid.Margin <= 0d));
            if (WaterSolid != null)
                members.Add(new(WaterSolid.Form, WaterSolid.Margin, WaterSolid.Margin <= 0d));
            return new(members.ToImmutable(), Water, Solid, WaterSolid, Fluid);
        }
    }

    /// <summary>One query's running state: the evaluations made and the solid last read.</summary>
    private sealed class Search(SolidEquilibrium owner, double[] z)
    {
        private int _evaluations;
        private SolidPhase _last;

        /// <summary>The point at one temperature and pressure, or no answer there.</summary>
        public Point? At(double T, double P)
        {
            // Every attempt is counted, including those that throw or fail to converge.
            _evaluations++;
            PhaseEquilibrium fluid;
            try
            {
                fluid = owner._flash.Calculate(new FlashSpec.TP(T, P), z);
            }
            catch (InvalidOperationException)
            {
                return null;   // no recorded condition for this fluid here
            }
            if (!fluid.Converged || !owner._flash.CheckAdditionalPhaseStability(fluid, z).Item1)
                return null;
            var point = owner.Assess(T, P, fluid);
            // NotConverged reports this solid, so a failed point leaves the last good solid in
            // place.
            _last = point.Solid;
            return point;
        }

        /// <summary>The result at the last point the search read.</summary>
        public SolidFormation Result(SolidFormationStatus status, double T, double P, Point point)
            => new(status, T, P, point.Solid, status == SolidFormationStatus.Found ? point.Fluid : null, _evaluations)
            {
                Assembly = owner._waterSolid == null ? null : point.Assembly()
            };

        /// <summary>The condition whose fluid could not be solved, with the solid last read.</summary>
        public SolidFormation NotConverged(double T, double P)
            => new(SolidFormationStatus.FluidNotConverged, T, P, _last, null, _evaluations);

        /// <summary>The crossing on the line between two cells, one negative and one not.</summary>
        public SolidFormation Solve(double stable, Point stablePoint, double unstable, Point unstablePoint,
            Func<double, (double T, double P)> state, bool linear)
        {
            var a = stable; double fa = stablePoint.Margin;
            var c = unstable; double fc = unstablePoint.Margin;
            // An exact zero on the present side is already the crossing, and no point is
            // evaluated.
            if (fa == 0d) { var at = state(a); return Result(SolidFormationStatus.Found, at.T, at.P, stablePoint); }
            // This tracks whichever point has the smallest absolute margin; the answer is that
            // point, which may be an original end rather than the last m.
            var fs = Math.Abs(fa) < Math.Abs(fc) ? (l: a, p: stablePoint) : (l: c, p: unstablePoint);
            bool found = false; int side = 0;
            // After 100 steps without meeting the tolerance, the best point is reported as
            // NotConverged rather than Found.
            for (int i = 0; i < 100; i++)
            {
                // False position: the line through (a, fa) and (c, fc) crosses zero at m. For
                // example, a = 250 with fa = -0.2 and c = 252.5 with fc = 0.3 gives m = 251.
                double m = (a * fc - c * fa) / (fc - fa);
                // This falls back to the midpoint when m is not strictly inside the bracket or is
                // NaN, so every step narrows the interval.
                if (!(m > Math.Min(a, c) && m < Math.Max(a, c))) m = 0.5 * (a + c);
                var cell = state(m);
                var at = At(cell.T, cell.P);
                if (!at.HasValue) return NotConverged(cell.T, cell.P);
                double fm = at.Value.Margin;
                if (Math.Abs(fm) < Math.Abs(fs.p.Margin)) fs = (m, at.Value);
                double scale = linear ? Math.Abs(m) : 1d;
                // In temperature the width tolerance is relative to |m|. In log pressure it is
                // absolute, so 1e-9 in ln P is a relative pressure width.
                if (Math.Abs(fm) <= 1e-12 || Math.Abs(c - a) <= 1e-9 * scale) { found = true; break; }
                // A sign change between a and m moves c to m. When the same end moves twice in a
                // row, the value at the fixed end is halved, so the next m is pulled towards it
                // rather than creeping from one side. fa and fc keep their signs throughout.
                if (fm * fa < 0d) { c = m; fc = fm; if (side == -1) fa *= 0.5; side = -1; }
                else { a = m; fa = fm; if (side == 1) fc *= 0.5; side = 1; }
            }
            var fin = state(fs.l);
            return Result(found ? SolidFormationStatus.Found : SolidFormationStatus.NotConverged,
                fin.T, fin.P, fs.p);
        }
    }

    #endregion
}
