/*
 * Unit tests for the numerics library. They cover 1D and 2D interpolation with their extrapolation
 * modes, and bracketed, Newton, secant and fixed-point root finding. They also cover a bounded
 * minimizer with three bound-handling modes, numerical Laplace inversion, and special functions.
 * Most expected values are worked by hand in the comments or come from closed forms, so each
 * assert targets a specific branch. Tolerances are decimal places, except for Erfc and Ei, which
 * use a bound relative to the expected value.
 */
using System.Numerics;
using Mimebex.Numerics.Interpolation;
using Mimebex.Numerics.Laplace;
using Mimebex.Numerics.Optimization;
using Mimebex.Numerics.RootFinding;
using Mimebex.Numerics.Special;

namespace Mimebex.Tests.Numerics;

public class NumericsTests
{
    [Fact]
    public void Table1D_SortsInputAndExtendsLastSegment()
    {
        // Unsorted (2,30),(0,0),(1,10): slopes 10 then 20.
        var t = InterpolationTable1D.Create([2, 0, 1], [30, 0, 10]);
        // After sorting, 1.5 lies in the [1, 2] segment, so 10 + 20·0.5 = 20, and the derivative
        // is that segment's slope, 20.
        Assert.Equal(20, t.Interpolate(1.5), 12);
        Assert.Equal(20, t.Differentiate(1.5), 12);
        Assert.Equal(50, t.Interpolate(3), 12);      // 30 + 20·1
        Assert.Equal(-10, t.Interpolate(-1), 12);    // 0 − 10·1
        // The expected 25 is the area from the smallest x, 0: the triangle on [0, 1] gives 5 and
        // the trapezoid on [1, 2] gives (10 + 30)/2 = 20.
        Assert.Equal(25, t.Integrate(2), 12);        // 5 + 20
    }

    [Fact]
    public void Table1D_ExtrapolationModes()
    {
        double[] x = [0, 1], y = [2, 4];
        var c = InterpolationTable1D.Create(x, y, extrapolation: ExtrapolationMode.Constant);
        Assert.Equal(2, c.Interpolate(-5));
        Assert.Equal(4, c.Interpolate(5));
        // Constant extrapolation also flattens the derivative to zero outside the table.
        Assert.Equal(0, c.Differentiate(5));
        // NaN mode answers NaN just past the last point instead of throwing.
        Assert.True(double.IsNaN(InterpolationTable1D.Create(x, y, extrapolation: ExtrapolationMode.NaN).Interpolate(1.1)));
        var th = InterpolationTable1D.Create(x, y, extrapolation: ExtrapolationMode.Throw);
        Assert.Equal(4, th.Interpolate(1));   // boundary is inside
        Assert.Throws<ArgumentOutOfRangeException>(() => th.Interpolate(-0.1));
        Assert.Throws<ArgumentOutOfRangeException>(() => th.Differentiate(1.1));
    }

    [Fact]
    public void Table1D_RejectsBadInput()
    {
        // Mismatched lengths and a single point are both rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => InterpolationTable1D.Create([0, 1], [1]));
        Assert.Throws<ArgumentException>(() => InterpolationTable1D.Create([0], [1]));
    }

    [Fact]
    public void NaturalCubic_MatchesHandSolvedSpline()
    {
        // (0,0),(1,1),(2,0): M0 = M2 = 0, 4·M1 = 6·(0 − 2 + 0) → M1 = −3,
        // so S(x) = −x³/2 + 3x/2 on [0, 1].
        var t = InterpolationTable1D.Create([0, 1, 2], [0, 1, 0], InterpolationMethod.CubicNatural);
        // S(0.5) = −0.125/2 + 0.75 = −0.0625 + 0.75 = 0.6875.
        Assert.Equal(0.6875, t.Interpolate(0.5), 12);
        Assert.Equal(1.125, t.Differentiate(0.5), 12);   // −3·0.25/2 + 1.5
    }

    [Fact]
    public void MonotonicCubic_DoesNotOvershootFlatSteps()
    {
        // Slopes at the flat/rising corners are 0 (PCHIP), so [1, 2] is 3t² − 2t³ and [0, 1] stays 0.
        var t = InterpolationTable1D.Create([0, 1, 2, 3], [0, 0, 1, 1], InterpolationMethod.MonotonicCubic);
        // At t = 0.25 in [1, 2], 3·0.0625 − 2·0.015625 = 0.1875 − 0.03125 = 0.15625.
        Assert.Equal(0.15625, t.Interpolate(1.25), 12);
        Assert.Equal(0.5, t.Interpolate(1.5), 12);
        // Zero end slopes keep the flat segment exactly 0, with no dip below it.
        Assert.Equal(0, t.Interpolate(0.5), 12);
    }

    [Fact]
    public void Akima_ReproducesLineAndNeedsFivePoints()
    {
        var t = InterpolationTable1D.Create([0, 1, 2, 3, 4], [1, 3, 5, 7, 9], InterpolationMethod.Akima);
        // The points lie on y = 2x + 1, so 2.5 must give 6.
        Assert.Equal(6, t.Interpolate(2.5), 10);
        // Four points are rejected by the Akima factory directly.
        Assert.ThrowsAny<ArgumentException>(() => AkimaSpline.Create([0, 1, 2, 3], [0, 1, 2, 3]));
    }

    [Fact]
    public void StepAndNearest()
    {
        var step = InterpolationTable1D.Create([0, 1, 2], [5, 7, 9], InterpolationMethod.Step);
        // Step holds the value from the left breakpoint: 1.5 takes y(1) = 7, and x = 1 exactly
        // also gives 7.
        Assert.Equal(7, step.Interpolate(1.5));
        Assert.Equal(7, step.Interpolate(1));
        // The input is unsorted; after sorting, x = 1 is equally far from 0 and 2, which is the
        // tie checked next.
        var near = NearestInterpolation.Create([2, 0], [3, 1]);
        Assert.Equal(1, near.Interpolate(1));     // tie keeps the lower x
        Assert.Equal(3, near.Interpolate(1.5));
        Assert.Throws<NotSupportedException>(() => near.Integrate(1));
        // A single point answers every x with its value, even far outside.
        Assert.Equal(7, NearestInterpolation.Create([4], [7]).Interpolate(-100));
        Assert.Throws<ArgumentException>(() => NearestInterpolation.Create([], []));
    }

    [Fact]
    public void Bilinear_InterpolatesAndClamps()
    {
        // z = x + y on corners of [0,2]×[0,4]; a plane is reproduced exactly.
        var b = BilinearInterpolation.Create([0, 2], [0, 4], new double[,] { { 0, 4 }, { 2, 6 } });
        // At (1, 3) the plane gives 1 + 3 = 4.
        Assert.Equal(4, b.Interpolate(1, 3), 12);
        Assert.Equal(2, b.Interpolate(5, -1), 12);   // clamped to (2, 0)
        // Descending x values are rejected.
        Assert.Throws<ArgumentException>(() => BilinearInterpolation.Create([2, 0], [0, 4], new double[2, 2]));
    }

    [Fact]
    public void Bicubic_CentralSlopesReproduceQuadraticInInterior()
    {
        // z = x² + y. Interior slopes are exact, so cell [1,2] at x = 1.5 gives 2.5 + (2 − 4)/8 = 2.25.
        double[] g = [0, 1, 2, 3];
        var z = new double[4, 4];
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                z[i, j] = g[i] * g[i] + g[j];
        var b = BicubicInterpolation.Create(g, g, z);
        // At (1.5, 0.5) the x² part is 2.25, as worked above, and y adds 0.5, giving 2.75.
        Assert.Equal(2.75, b.Interpolate(1.5, 0.5), 12);
        // Edge cell uses the one-sided slope 1 at x = 0: 0.5 + (1 − 2)/8 = 0.375.
        Assert.Equal(0.375, b.Interpolate(0.5, 0), 12);
        // Three x points are rejected even though the 3×4 grid matches the axes.
        Assert.Throws<ArgumentException>(() => BicubicInterpolation.Create([0, 1, 2], g, new double[3, 4]));
    }

    [Fact]
    public void Table2D_ExtrapolationModes()
    {
        double[] x = [0, 10], y = [0, 5];
        var z = new double[,] { { 1, 2 }, { 3, 4 } };
        // Linear extrapolation is not offered for 2D tables.
        Assert.Throws<NotSupportedException>(() => InterpolationTable2D.Create(x, y, z, extrapolation: ExtrapolationMode.Linear));
        Assert.Equal(3, InterpolationTable2D.Create(x, y, z).Interpolate(12, -1), 12);   // corner (10, 0)
        Assert.Throws<ArgumentOutOfRangeException>(() => InterpolationTable2D.Create(x, y, z, extrapolation: ExtrapolationMode.Throw).Interpolate(-1, 1));
    }

    [Fact]
    public void Brent_FindsBracketedRoot_AndRejectsSameSigns()
    {
        var r = Solver.FindRoot(x => x * x - 2, 0, 2);
        Assert.True(r.Converged);
        Assert.Equal(Math.Sqrt(2), r.Value, 8);
        var edge = Solver.FindRoot(x => x - 1, 1, 3);
        // A root exactly at the left bracket end is returned with zero iterations.
        Assert.Equal((1.0, 0), (edge.Value, edge.Iterations));
        // x² + 1 is positive at both ends, so there is no bracket.
        Assert.Throws<SolverException>(() => Solver.FindRoot(x => x * x + 1, -1, 1));
    }

    [Fact]
    public void Newton_CountsStepsAndFailsOnFlatDerivative()
    {
        // 1 → 1.5 → 1.41667 → 1.4142157 → 1.41421356237; |f| < 1e-8 after 4 steps.
        var r = Solver.FindRootNewton(x => x * x - 2, x => 2 * x, 1);
        Assert.Equal(4, r.Iterations);
        Assert.Equal(Math.Sqrt(2), r.Value, 11);
        // From 0 the derivative 2x is zero, so the first Newton step cannot be taken.
        Assert.Throws<SolverException>(() => Solver.FindRootNewton(x => x * x + 1, x => 2 * x, 0));
    }

    [Fact]
    public void BoundedNewton_NudgesOffFlatStartAndStopsAtClampedBound()
    {
        // f' = 0 at the start: nudged by 1% of [0, 10] to 0.1, then Newton reaches 2.
        var r = Solver.FindRootNewton(x => x * x - 4, x => 2 * x, 0, 0, 10);
        Assert.True(r.Converged);
        Assert.Equal(2, r.Value, 8);
        // Root 5 lies outside [0, 3]: the step clamps to 3 twice and stops on the zero step.
        var b = Solver.FindRootNewton(x => x - 5, _ => 1, 1, 0, 3);
        // 1 steps to 5 and is clamped to 3, then 3 steps again to 3 with zero change, giving 2
        // iterations; FinalError 2 is |3 − 5|.
        Assert.Equal((3.0, 2, 2.0), (b.Value, b.Iterations, b.FinalError));
    }

    [Fact]
    public void Secant_ConvergesAndRejectsEqualGuesses()
    {
        var r = Solver.FindRootSecant(x => x * x - 2, 1, 2);
        Assert.Equal(Math.Sqrt(2), r.Value, 8);
        // Equal guesses give a zero denominator in the first secant step and are rejected.
        Assert.Throws<SolverException>(() => Solver.FindRootSecant(x => x * x - 2, 1, 1));
    }

    [Fact]
    public void FixedPoint_RelaxedDottieNumber_AndUnconvergedThrows()
    {
        // With relaxation 0.6 and a 1e-12 tolerance the iteration still reaches the fixed point of
        // cos, about 0.739085.
        var r = Solver.FixedPoint(Math.Cos, 1, new SolverOptions { Relaxation = 0.6, Tolerance = 1e-12 });
        Assert.Equal(0.7390851332151607, r.Value, 10);
        var stuck = Solver.FixedPoint(Math.Cos, 1, new SolverOptions { MaxIterations = 2 });
        Assert.False(stuck.Converged);
        // Two iterations from 1 give cos(cos 1), so the unconverged value is the last iterate.
        Assert.Equal(Math.Cos(Math.Cos(1)), stuck.Value, 15);
        // Converting an unconverged result to double throws, and the exception carries that
        // result.
        var ex = Assert.Throws<SolverException>(() => { double v = stuck; });
        Assert.Same(stuck, ex.Result);
    }

    [Fact]
    public void BoundedFixedPoint_StopsOnUpperBound()
    {
        // g(x) = x + 1 has no fixed point; clamping to [0, 3] makes 3 one.
        var r = Solver.FixedPoint(x => x + 1, -5, 0, 3);
        Assert.True(r.Converged);
        Assert.Equal((3.0, 4), (r.Value, r.Iterations));   // 0→1→2→3→3
    }

    [Fact]
    public void Minimizer_FindsInteriorMinimum()
    {
        // (x − 1)² + (y + 2)² + 1 has its minimum 1 at (1, −2), inside the [−5, 5] box.
        var r = Minimizer.Minimize(p => Math.Pow(p[0] - 1, 2) + Math.Pow(p[1] + 2, 2) + 1,
            [0, 0], [-5, -5], [5, 5]);
        Assert.True(r.Converged);
        Assert.Equal(1, r.Point[0], 3);
        Assert.Equal(-2, r.Point[1], 3);
        Assert.Equal(1, r.Value, 6);
    }

    [Theory]
    [InlineData(BoundHandling.Infeasible)]
    [InlineData(BoundHandling.Penalty)]
    public void Minimizer_ActiveBoundIsHeld(BoundHandling handling)
    {
        // (x − 3)² on [0, 1] is least at the bound x = 1, value 4.
        var r = Minimizer.Minimize(p => (p[0] - 3) * (p[0] - 3), [0.5], [0], [1],
            new MinimizerOptions { BoundHandling = handling });
        // Both modes are expected to end on the bound and to report that the search tried to leave
        // the box.
        Assert.Equal(1, r.Point[0], 3);
        Assert.Equal(4, r.Value, 2);
        Assert.True(r.TriedToLeaveBounds);
    }

    [Fact]
    public void Minimizer_ReflectOnceScoresOnlyInsideTheBox()
    {
        // Start (0.5, 0.9), steps (3, 0.3) on [0, 1]²: the starting vertices (3.5, 0.9) and
        // (0.5, 1.2) reflect to (−1.5 → clamped 0, 0.9) and (0.5, 0.8) before scoring.
        var seen = new List<double[]>();
        var r = Minimizer.Minimize(p => { seen.Add([.. p]); return (p[0] - 3) * (p[0] - 3) + p[1] * p[1]; },
            [0.5, 0.9], [0, 0], [1, 1],
            new MinimizerOptions { BoundHandling = BoundHandling.ReflectOnce, InitialStep = [3, 0.3] });
        // seen[0] is the start; seen[1] and seen[2] are the other two starting vertices, already
        // reflected into the box.
        Assert.Equal([0.0, 0.9], seen[1]);
        Assert.Equal(0.8, seen[2][1], 12);
        Assert.All(seen, p => Assert.True(p[0] is >= 0 and <= 1 && p[1] is >= 0 and <= 1));
        // Excursions still record the proposed 3.5 from before reflection.
        Assert.Contains(r.Excursions, e => e.Dimension == 0 && e.Proposed == 3.5);
        Assert.Equal(1, r.Point[0], 3);   // (x − 3)² + y² on the box: least at (1, 0), value 4
        Assert.Equal(4, r.Value, 2);
    }

    [Fact]
    public void Minimizer_RejectsIllPosedProblemsAndReportsBudgetStop()
    {
        Func<double[], double> f = p => p[0] * p[0];
        // Lower above upper, bound arrays of the wrong length, and a zero initial step each throw.
        Assert.Throws<MinimizerException>(() => Minimizer.Minimize(f, [0], [1], [0]));
        Assert.Throws<MinimizerException>(() => Minimizer.Minimize(f, [0], [0, 0], [1]));
        Assert.Throws<MinimizerException>(() => Minimizer.Minimize(f, [0], [0], [1], new MinimizerOptions { InitialStep = [0.0] }));

        // Three evaluations are too few to converge from 10, so the result is unconverged and
        // PointOrThrow throws with it attached.
        var r = Minimizer.Minimize(p => Math.Pow(p[0] - 3, 2) + 1, [10], [-20], [20], new MinimizerOptions { MaximumEvaluations = 3 });
        Assert.False(r.Converged);
        var ex = Assert.Throws<MinimizerException>(() => r.PointOrThrow());
        Assert.Same(r, ex.Result);
    }

    // ── Laplace inversion: L⁻¹{1/(s+1)} = e^(−t) ──

    [Fact]
    public void LaplaceInversions_RecoverDecayingExponential()
    {
        double exact = Math.Exp(-1);
        // Each method has its own tolerance: 4 places for Stehfest, 8 for Talbot, and 1e-6
        // absolute for the Fourier series.
        Assert.Equal(exact, Stehfest.Inverse(s => 1 / (s + 1), 1.0), 4);
        Assert.Equal(exact, Talbot.Inverse(s => 1 / (s + 1), 1.0), 8);
        Assert.Equal(exact, Fourier.Inverse(s => 1 / (s + Complex.One), 1.0), 1e-6);   // N = 16 truncation ≈ 4e-7
        Assert.Equal(2.0, Stehfest.Inverse(s => 1 / (s * s), 2.0), 4);   // L⁻¹{1/s²} = t
        // A Stehfest term count of 7 is rejected, as is time zero.
        Assert.Throws<ArgumentException>(() => Stehfest.Inverse(s => 1 / s, 1.0, 7));
        Assert.Throws<ArgumentOutOfRangeException>(() => Stehfest.Inverse(s => 1 / s, 0.0));
    }

    // ── Special functions (reference values: A&S tables / closed forms) ──

    [Theory]
    [InlineData(0.5, 0.5204998778130465)]    // first rational interval
    [InlineData(1.0, 0.8427007929497149)]    // middle interval
    [InlineData(-2.0, -0.9953222650189527)]  // tail, odd symmetry
    [InlineData(6.5, 1.0)]                   // saturated
    public void Erf_Values(double x, double expected) => Assert.Equal(expected, ErrorFunction.Erf(x), 15);

    /// <summary>
    /// The tolerance is 1e-14 relative to the expected value, floored at 1e-300, so the 0.0 case at
    /// x = 30 still gets a small non-zero tolerance.
    /// </summary>
    [Theory]
    [InlineData(0.1, 0.8875370839817151)]
    [InlineData(0.5, 0.4795001221869535)]
    [InlineData(1.0, 0.1572992070502851)]
    [InlineData(-1.0, 1.8427007929497149)]
    [InlineData(3.0, 2.209049699858544e-05)]
    [InlineData(30.0, 0.0)]
    public void Erfc_Values(double x, double expected) =>
        Assert.Equal(expected, ErrorFunction.Erfc(x), Math.Max(Math.Abs(expected), 1e-300) * 1e-14);

    [Fact]
    public void ErfInv_InvertsAndRejectsOutOfRange()
    {
        Assert.Equal(0.4769362762044699, ErrorFunction.ErfInv(0.5), 14);
        Assert.Equal(-1.1630871536766742, ErrorFunction.ErfInv(-0.9), 14);
        // ErfInv(1) is +∞ rather than an error, while 1.5 lies outside the domain and throws.
        Assert.Equal(double.PositiveInfinity, ErrorFunction.ErfInv(1));
        Assert.Throws<ArgumentOutOfRangeException>(() => ErrorFunction.ErfInv(1.5));
    }

    [Fact]
    public void ScaledErfc_AllBranches()
    {
        // At 0 the result is exactly 1; the other inputs each reach the branch named in their
        // comment.
        Assert.Equal(1.0, ScaledComplementaryError.Evaluate(0));
        Assert.Equal(0.427583576155807, ScaledComplementaryError.Evaluate(1), 13);    // series
        Assert.Equal(0.2553956763105057, ScaledComplementaryError.Evaluate(2), 13);   // fraction
        Assert.Equal(0.02254957243264136, ScaledComplementaryError.Evaluate(25), 14); // asymptotic
        Assert.Throws<ArgumentOutOfRangeException>(() => ScaledComplementaryError.Evaluate(-1));
    }

    /// <summary>
    /// Tolerance is 1e-13 of the expected magnitude, so values near 1e24 and near 1e-3 are held to
    /// the same relative accuracy.
    /// </summary>
    [Theory]
    [InlineData(-5.0, -0.0011482955912753258)]  // continued fraction
    [InlineData(-2.0, -0.04890051070806112)]    // double-double series
    [InlineData(-1.0, -0.21938393439552027)]    // power series
    [InlineData(5.0, 40.18527535580318)]        // direct series
    [InlineData(7.3, 245.11611221637407)]       // argument addition
    [InlineData(60.0, 1.9361822139292765e24)]   // asymptotic continued fraction
    public void Ei_Values(double x, double expected) =>
        Assert.Equal(expected, ExponentialIntegral.Ei(x), Math.Abs(expected) * 1e-13);

    [Fact]
    public void Ei_RootWindowAndZero()
    {
        // Ei crosses zero near 0.3725, and the test expects a result within 1e-14 of zero there.
        Assert.Equal(0, ExponentialIntegral.Ei(0.37250741078136663), 14);
        // Ei tends to −∞ at 0, and the function answers double.MinValue there.
        Assert.Equal(double.MinValue, ExponentialIntegral.Ei(0));
    }

    [Fact]
    public void IncompleteGamma_ClosedForms()
    {
        Assert.Equal(1 - Math.Exp(-0.5), IncompleteGamma.LowerRegularized(1, 0.5), 14);    // series
        Assert.Equal(Math.Exp(-3), IncompleteGamma.UpperRegularized(1, 3), 14);            // continued fraction
        Assert.Equal(1 - 5 * Math.Exp(-2), IncompleteGamma.LowerRegularized(3, 2), 14);    // 1 − e⁻²(1 + 2 + 2)
        Assert.Equal(ErrorFunction.Erf(2), IncompleteGamma.LowerRegularized(0.5, 4), 14);  // P(½, x) = erf √x
        // At x = 0, P is 0 and Q is 1.
        Assert.Equal((0.0, 1.0), (IncompleteGamma.LowerRegularized(2, 0), IncompleteGamma.UpperRegularized(2, 0)));
        // a = 0 and negative x are rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => IncompleteGamma.LowerRegularized(0, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => IncompleteGamma.UpperRegularized(1, -1));
    }

    [Fact]
    public void ScaledBessel_Values()
    {
        Assert.Equal(0.46575960759364043, ScaledBessel.I0e(1), 14);
        // I0e is even, so its value at −10 matches +10, while I1e is odd, hence the negative value
        // at −1.
        Assert.Equal(0.12783333716342861, ScaledBessel.I0e(-10), 14);
        Assert.Equal(-0.20791041534970845, ScaledBessel.I1e(-1), 14);
        Assert.Equal(1.1444630798068950, ScaledBessel.K0e(1), 13);
        Assert.Equal(0.54780756431351899, ScaledBessel.K0e(5), 14);
        Assert.Equal(1.6361534862632582, ScaledBessel.K1e(1), 13);
        Assert.Equal(0.80656348012878690, ScaledBessel.K1e(3), 14);
        // K0 diverges at zero, so K0e(0) is +∞, and K1e of a negative argument is NaN.
        Assert.Equal(double.PositiveInfinity, ScaledBessel.K0e(0));
        Assert.True(double.IsNaN(ScaledBessel.K1e(-1)));
    }
}
