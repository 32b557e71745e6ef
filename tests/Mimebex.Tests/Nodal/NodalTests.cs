/*
 * Exercises nodal analysis. OperatingPointSolver intersects an inflow curve with a tabulated
 * outflow curve, and ChokedOperatingPointSolver does the same through a choke and a tubing model.
 * Inflow is a straight line with J = 1 and 3000 psi, so every expected crossing can be solved by
 * hand. ColumnModel gives a constant 1000 psi between tubing ends. The tests cover one, no and two
 * crossings, and rates where outflow is undefined. They also cover argument checks, inflow curve
 * shapes, the split of oil into liquid and gas, and the choke flow regime.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Orchestration.Nodal;
using Mimebex.Engineering.SF.Choke;
using Mimebex.Engineering.SF.Choke.MultiPhase;
using Mimebex.Engineering.VFP.Abstractions;

namespace Mimebex.Tests.Nodal;

public class NodalTests
{
    // Straight-line inflow used throughout: J = 1 bbl/d/psi, pr = 3000 psi, so q = 3000 − pwf.
    private static InflowPerformanceCurve Inflow() => InflowPerformanceCurve.Linear(1.0, Pressure.FromPsi(3000));

    /// <summary>
    /// Builds a TabulatedCurve from pairs given in bbl/d and psi; the same type serves here both as
    /// an outflow table and as a tabulated inflow curve.
    /// </summary>
    private static TabulatedCurve Table(params (double BblPerD, double Psi)[] points)
        => new(points.Select(p => (FlowRate.FromBblPerD(p.BblPerD), Pressure.FromPsi(p.Psi))));

    // Tubing that adds a fixed 1000 psi column whatever the rates.
    private sealed class ColumnModel : IMultiPhaseFlowModel
    {
        /// <summary>
        /// Throws so that any test reaching PressureGradient fails; these tests only pass while the
        /// solvers use OutletPressure and InletPressure.
        /// </summary>
        public PressureGradient PressureGradient(FlowRate Ql, FlowRate Qg, Pressure P) => throw new NotSupportedException();
        public Pressure OutletPressure(Pressure inletPressure, FlowRate Ql, FlowRate Qg) => Pressure.FromPsi(inletPressure.Psi - 1000);
        public Pressure InletPressure(Pressure outletPressure, FlowRate Ql, FlowRate Qg) => Pressure.FromPsi(outletPressure.Psi + 1000);
        public string FlowPattern(FlowRate Ql, FlowRate Qg, Pressure P) => "";
    }

    [Fact]
    public void LinearInflowAgainstLinearOutflow_MeetsAtHandSolvedPoint()
    {
        // Outflow p = 1000 + 0.5q: 3000 − q = 1000 + 0.5q gives q = 1333.33 bbl/d at 1666.67 psi.
        var result = OperatingPointSolver.Solve(Inflow(), Table((0, 1000), (4000, 3000)));

        var point = Assert.Single(result.Crossings);
        Assert.True(point.IsStable);
        Assert.Same(point, result.OperatingPoint);
        Assert.Equal(1333.333, point.Rate.BblPerD, 3);
        Assert.Equal(1666.667, point.FlowingPressure.Psi, 3);
        // The crossing also carries a rate bracket, which must contain the reported rate.
        Assert.True(point.RateLowerBound.BblPerD <= point.Rate.BblPerD && point.Rate.BblPerD <= point.RateUpperBound.BblPerD);
        Assert.Equal(0, result.UndefinedSampleCount);
    }

    [Fact]
    public void OutflowTableShorterThanInflowRange_CountsUnsampledRatesAsGaps()
    {
        // Same line but only to 2000 bbl/d; the grid runs 0..3000 in 15 bbl/d steps, so indices
        // 134..200 (67 rates) lie beyond the table.
        var result = OperatingPointSolver.Solve(Inflow(), Table((0, 1000), (2000, 2000)));

        Assert.Equal(1333.333, result.OperatingPoint!.Rate.BblPerD, 3);
        // 3000/15 = 200 steps gives 201 grid rates; index 134 is 2010 bbl/d, the first past the
        // table's 2000 bbl/d end, so indices 134..200 make 67 gaps.
        Assert.Equal(67, result.UndefinedSampleCount);
    }

    [Fact]
    public void OutflowAboveReservoirPressure_HasNoOperatingPoint()
    {
        // Outflow starts at 3500 psi, above the 3000 psi reservoir pressure, and only rises while
        // inflow pressure only falls, so the curves never meet.
        var result = OperatingPointSolver.Solve(Inflow(), Table((0, 3500), (4000, 5500)));

        Assert.Empty(result.Crossings);
        Assert.False(result.HasOperatingPoint);
    }

    [Fact]
    public void JShapedOutflow_GivesUnstableThenStableCrossing_AndPicksTheStableOne()
    {
        // Outflow 3000 − 0.5q to 1000, then 4500 − 2q to 2000, then q − 1500:
        // inflow − q is −500 at 1000, +500 at 2000, so it crosses at q = 1500 (p = 1500, unstable)
        // and again at 4500 − 2q = 0, q = 2250 (p = 750, stable).
        var result = OperatingPointSolver.Solve(Inflow(), Table((0, 3000), (1000, 2500), (2000, 500), (4000, 2500)));

        Assert.Equal(2, result.Crossings.Count);
        // At 1500 bbl/d the outflow slope is −2 psi per bbl/d, steeper down than inflow's −1, and
        // the test expects that crossing to be unstable. At 2250 the outflow slope is +1, and that
        // stable crossing becomes OperatingPoint.
        var unstable = Assert.Single(result.UnstableCrossings);
        Assert.Equal(1500, unstable.Rate.BblPerD, 3);
        Assert.Equal(2250, result.OperatingPoint!.Rate.BblPerD, 3);
        Assert.Equal(750, result.OperatingPoint.FlowingPressure.Psi, 3);
    }

    [Fact]
    public void Solver_RejectsTooFewSamplesAndNullCurves()
    {
        // A sample count of 2 is rejected, while the default count used by the other tests is
        // accepted.
        Assert.Throws<ArgumentOutOfRangeException>(() => OperatingPointSolver.Solve(Inflow(), Table((0, 1000), (4000, 3000)), 2));
        Assert.Throws<ArgumentNullException>(() => OperatingPointSolver.Solve(null!, Table((0, 1000), (4000, 3000))));
    }

    [Fact]
    public void InflowCurves_ZeroAtReservoirPressure_AndMaximumRateAtZeroPressure()
    {
        var linear = Inflow();
        Assert.Equal(3000, linear.MaximumRate.BblPerD, 6);
        // Above reservoir pressure the rate is held at zero instead of going negative.
        Assert.Equal(0, linear.RateAt(Pressure.FromPsi(3500)).BblPerD);
        Assert.Equal(1000, linear.RateAt(Pressure.FromPsi(2000)).BblPerD, 6);

        // Generalized Vogel, pb = 2000: J(pr − pb) + (5/9)·J·pb = 1000 + 1111.11 at pwf = 0.
        var vogel = InflowPerformanceCurve.GeneralizedVogel(1.0, Pressure.FromPsi(3000), Pressure.FromPsi(2000));
        Assert.Equal(2111.111, vogel.MaximumRate.BblPerD, 3);

        Assert.Throws<ArgumentOutOfRangeException>(() => InflowPerformanceCurve.Linear(1.0, Pressure.FromPsi(0)));
    }

    [Fact]
    public void TabulatedInflow_InterpolatesByPressure_AndRejectsBadTables()
    {
        var table = new TabulatedCurve(new[]
        {
            (FlowRate.FromCubicMetresPerSecond(0.02), Pressure.FromPsi(1000)),
            (FlowRate.FromCubicMetresPerSecond(0.01), Pressure.FromPsi(2000)),
        });
        // 1500 psi is halfway between the two points, so the rate is halfway between 0.02 and 0.01
        // m³/s; the points are given in descending rate order.
        Assert.Equal(0.015, table.RateAt(Pressure.FromPsi(1500)).CubicMetresPerSecond, 12);
        Assert.Equal(0, table.RateAt(Pressure.FromPsi(2500)).CubicMetresPerSecond);
        // Above the highest tabulated pressure the rate is zero, but a pressure below the lowest
        // tabulated point throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => table.RateAt(Pressure.FromPsi(500)));

        // Pressures that fall and rise again are a lift curve, not an inflow curve.
        Assert.Throws<InvalidOperationException>(() => Table((0, 1000), (1, 500), (2, 900)).RateAt(Pressure.FromPsi(700)));
        // A single point is too few, and two points at the same rate are rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => Table((0, 1000)));
        Assert.Throws<ArgumentOutOfRangeException>(() => Table((5, 1000), (5, 2000)));
    }

    [Fact]
    public void WellStream_SplitsOilIntoLiquidAndGas()
    {
        var stream = new WellStream(SolutionRelation.FromScfPerStb(500), 0.2);

        // Liquid is oil / (1 − 0.2), so 800 / 0.8 = 1000 bbl/d. Gas is 800 × 500 scf = 0.4
        // MMscf/d. The ratio per liquid barrel is 500 × 0.8 = 400; a second argument of 1.0 would
        // divide by zero and is rejected.
        Assert.Equal(1000, stream.LiquidRateAt(FlowRate.FromBblPerD(800)).BblPerD, 6);
        Assert.Equal(0.4, stream.GasRateAt(FlowRate.FromBblPerD(800)).MmscfPerD, 9);
        Assert.Equal(400, stream.GasLiquidRatioScfPerLiquidBbl, 9);
        Assert.Throws<ArgumentOutOfRangeException>(() => new WellStream(SolutionRelation.FromScfPerStb(500), 1.0));
    }

    [Fact]
    public void WellheadPerformance_RunsTubingUpFromInflowRate()
    {
        var curve = new WellheadPerformanceCurve(Inflow(), new ColumnModel(), SolutionRelation.FromScfPerStb(500));

        // At 2000 psi bottomhole the inflow gives 3000 − 2000 = 1000 bbl/d, and ColumnModel takes
        // 1000 psi off, leaving 1000 psi at the wellhead. At 3000 psi the inflow rate is zero and
        // the sample is refused.
        var point = curve.Sample(Pressure.FromPsi(2000));
        Assert.Equal(1000, point.Rate.BblPerD, 6);
        Assert.Equal(1000, point.WellheadPressure.Psi, 6);
        Assert.Throws<ArgumentOutOfRangeException>(() => curve.Sample(Pressure.FromPsi(3000)));
    }

    [Fact]
    public void ChokedWell_OperatingPointAndRegimeAcrossChoke()
    {
        // Gilbert at R = 1000 scf/bbl and S = 32/64: pwh = 435·q/32^1.89 = 0.62195·q.
        // 3000 − q = 1000 + 0.62195q gives q = 1233.08 bbl/d, pwh = 766.92, pwf = 1766.92 psi.
        var lift = new ChokedLiftCurve(new ColumnModel(), new GilbertChoke(), Length.FromInches(0.5), SolutionRelation.FromScfPerStb(1000));

        // With no downstream pressure given, the test expects no flow regime and a point that
        // counts as valid.
        var free = ChokedOperatingPointSolver.Solve(Inflow(), lift);
        var point = free.OperatingPoint!;
        Assert.Equal(1233.083, point.Rate.BblPerD, 2);
        Assert.Equal(766.917, point.WellheadPressure.Psi, 2);
        Assert.Equal(1766.917, point.BottomholePressure.Psi, 2);
        Assert.Null(point.FlowRegime);
        Assert.True(point.IsValid);
        // The choke has no pressure at zero rate, so the first sample is a gap.
        Assert.Equal(1, free.UndefinedSampleCount);

        // 200/766.9 = 0.26 ≤ 0.55: critical, as Gilbert assumes.
        var critical = ChokedOperatingPointSolver.Solve(Inflow(), lift, Pressure.FromPsi(200)).OperatingPoint!;
        Assert.Equal(ChokeFlowRegime.Critical, critical.FlowRegime);
        Assert.True(critical.IsValid);

        // 600/766.9 = 0.78 > 0.55: subcritical, outside Gilbert's regime.
        var subcritical = ChokedOperatingPointSolver.Solve(Inflow(), lift, Pressure.FromPsi(600)).OperatingPoint!;
        Assert.Equal(ChokeFlowRegime.Subcritical, subcritical.FlowRegime);
        Assert.False(subcritical.IsValid);
    }

    [Fact]
    public void ChokedWell_ErrorPathsAndNoCrossing()
    {
        var lift = new ChokedLiftCurve(new ColumnModel(), new GilbertChoke(), Length.FromInches(0.5), SolutionRelation.FromScfPerStb(1000));

        // Zero rate has no choke pressure, which matches the gap counted in the free solve.
        Assert.Throws<ArgumentOutOfRangeException>(() => lift.RequiredWellheadPressure(FlowRate.FromBblPerD(0)));
        // A critical pressure ratio of 1.0 is refused, and a 5 in choke size is rejected when the
        // curve is built.
        Assert.Throws<ArgumentOutOfRangeException>(() => ChokedOperatingPointSolver.Solve(Inflow(), lift, criticalPressureRatio: 1.0));
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            new ChokedLiftCurve(new ColumnModel(), new GilbertChoke(), Length.FromInches(5), SolutionRelation.FromScfPerStb(1000)));

        // A 1000 psi column against a 900 psi reservoir: nothing flows, and the downstream pressure is dropped.
        var none = ChokedOperatingPointSolver.Solve(InflowPerformanceCurve.Linear(1.0, Pressure.FromPsi(900)), lift, Pressure.FromPsi(200));
        Assert.False(none.HasOperatingPoint);
        Assert.Null(none.DownstreamPressure);
    }
}
