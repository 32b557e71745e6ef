using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Mixing;
using Mimebex.Engineering.Thermodynamics.Models;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MathNet.Numerics.RootFinding;

namespace Mimebex.Engineering.Thermodynamics.Envelopes.CriticalPoint;

/// <summary>
/// True-critical point for a van der Waals one-fluid mixture by the Heidemann-Khalil
/// reduced form. At each volume <c>v</c> the solver finds the highest temperature at which
/// the smallest eigenvalue of the matrix Q vanishes, and evaluates the cubic form Y(d)
/// along the matching eigenvector there. It then scans <c>v</c> for sign changes of Y(d)(v)
/// and refines each bracket.
/// </summary>
/// <remarks>
/// <para>
/// <b>Scope.</b> The reduced form is specific to the van der Waals one-fluid mixing rule,
/// so this solver rejects any other mixing rule.
/// </para>
/// <para>
/// <b>Validation.</b> The volume scan starts at KLow · b_m and ends at KHigh · b_m. A root
/// is accepted only if its temperature is positive and lies within
/// [0.3·min Tc, 1.5·max Tc] and its pressure is positive.
/// </para>
/// </remarks>
public sealed class HeidemannKhalilCriticalPointSolver : ICriticalPointSolver
{
    private const double R = 8.314462618;

    /// <summary>
    /// Scan floor and ceiling multipliers of the mixture covolume b_m.
    /// </summary>
    private const double KLow = 1.3;
    private const double KHigh = 8.0;

    private readonly int _maxIterations;
    private readonly int _volumeSubdivisions;
    private readonly int _temperatureSubdivisions;

    /// <inheritdoc />
    public string Name => "Heidemann-Khalil";

    /// <inheritdoc />
    public CriticalPointKind Kind => CriticalPointKind.TrueCritical;

    /// <summary>Uses the default iteration budget and grid resolutions.</summary>
    public HeidemannKhalilCriticalPointSolver()
        : this(maxIterations: 100, volumeSubdivisions: 40, temperatureSubdivisions: 60)
    {
    }

    /// <summary>
    /// Configures iteration budget and grid resolutions of the volume and temperature scans.
    /// </summary>
    public HeidemannKhalilCriticalPointSolver(int maxIterations, int volumeSubdivisions, int temperatureSubdivisions)
    {
        _maxIterations = maxIterations;
        _volumeSubdivisions = volumeSubdivisions;
        _temperatureSubdivisions = temperatureSubdivisions;
    }

    /// <inheritdoc />
    /// <exception cref="NotSupportedException">The mixing rule is not <see cref="VanDerWaalsMixing"/>.</exception>
    public CriticalPointResult Calculate(CubicEoS eos, Mixture mixture)
    {
        eos.ValidateConsistentWith(mixture);

        if (eos.MixingRule is not VanDerWaalsMixing)
        {
            throw new NotSupportedException(
                "The Heidemann-Khalil reduced form hardwires the van der Waals one-fluid " +
                "composition dependence and needs third composition derivatives, which this " +
                $"solver does not take from the mixing rule. '{eos.MixingRule.Name}' is not " +
                "supported. Use MechanicalCriticalPointSolver for a critical point of a " +
                "non-vdW1 rule.");
        }

        var state = new SolverState(eos, mixture);
        var evaluations = 0;

        // Probe the cubic form Y(d) on a uniform volume grid between the scan floor
        // and ceiling; neighbouring points with opposite signs bracket a root.
        var vFloor = KLow * state.Bm;
        var vCeiling = KHigh * state.Bm;
        var dv = (vCeiling - vFloor) / _volumeSubdivisions;
        var probe = new List<(double V, double Y)>(capacity: _volumeSubdivisions + 1);
        // The half-step slack on the bound keeps the ceiling point despite floating-point drift in
        // v, giving _volumeSubdivisions + 1 probes; with the defaults dv = (8.0 − 1.3)·b_m/40 =
        // 0.1675·b_m.
        for (var v = vFloor; v <= vCeiling + dv / 2; v += dv)
        {
            var y = CubicFormAtSingularTemperature(state, v, ref evaluations, out _);
            if (y is not null)
            {
                probe.Add((v, y.Value));
            }
        }

        var brackets = new List<(double Vlo, double Vhi)>();
        for (var i = 1; i < probe.Count; i++)
        {
            // Points where Y is undefined are dropped from probe, so list neighbours may be
            // several steps apart; only neighbours within one grid step form a bracket, never a
            // sign change across a gap.
            if (probe[i].V - probe[i - 1].V < 1.5 * dv && probe[i - 1].Y * probe[i].Y < 0)
            {
                brackets.Add((probe[i - 1].V, probe[i].V));
            }
        }

        if (brackets.Count == 0)
        {
            return CriticalPointResult.NotConverged(
                Kind,
                evaluations,
                $"{Name} (cubic form has no root in the volume window)");
        }

        // Try brackets from the largest upper volume downward; the first root that
        // passes validation is returned.
        brackets.Sort((a, b) => b.Vhi.CompareTo(a.Vhi)); // decreasing v_upper

        foreach (var (vlo, vhi) in brackets)
        {
            // Continuity memory from the scan or an earlier bracket would bias Case A and the
            // eigenvector orientation, so each bracket starts fresh.
            state.ResetContinuity();
            var localEvals = 0;
            double lastV = double.NaN, lastT = 0;
            // The callback records the last volume and its singular temperature so the root's
            // temperature can usually be reused without another evaluation.
            var found = Brent.TryFindRoot(v =>
                    {
                        var y = CubicFormAtSingularTemperature(state, v, ref localEvals, out var tc);
                        lastV = v;
                        lastT = tc;
                        return y ?? double.NaN;
                    }, vlo, vhi, accuracy: 1e-9 * state.Bm, maxIterations: _maxIterations, out var vRoot);
            evaluations += localEvals;
            if (found)
            {
                var tRoot = lastT;
                // The returned root need not be the last point evaluated; unless it matches within
                // 1e-6 relative, the temperature is recomputed at vRoot.
                if (double.IsNaN(lastV) || Math.Abs(lastV - vRoot) > 1e-6 * vRoot)
                {
                    CubicFormAtSingularTemperature(state, vRoot, ref evaluations, out tRoot);
                }
                // Reject non-physical roots and temperatures outside
                // [0.3·min Tc, 1.5·max Tc] — see class remarks.
                if (tRoot > 0)
                {
                    var pRoot = state.Pressure(tRoot, vRoot);
                    // The temperature scan reaches down to 0.25·min Tc, so singular temperatures
                    // between 0.25 and 0.3 times the lowest Tc are found but rejected here.
                    if (pRoot > 0 && tRoot >= 0.3 * state.TcMin && tRoot <= 1.5 * state.TcMax)
                    {
                        return new CriticalPointResult(
                            Tc: tRoot,
                            Pc: pRoot,
                            Kind: Kind,
                            Vc: vRoot,
                            Converged: true,
                            Iterations: evaluations,
                            Method: Name);
                    }
                }
            }
        }

        return CriticalPointResult.NotConverged(Kind, evaluations,
            $"{Name} (no root of the cubic form survived validation; {brackets.Count} bracket(s) tried)");
    }

    /// <summary>
    /// Evaluates the cubic form at the singular temperature of the given volume, returning
    /// null when no singular temperature or eigen-decomposition is available. The singular
    /// temperature is returned in <paramref name="singularT"/>.
    /// </summary>
    private double? CubicFormAtSingularTemperature(SolverState state, double v, ref int evaluations, out double singularT)
    {
        singularT = SolveSingularTemperature(state, v, ref evaluations);
        // SolveSingularTemperature returns 0 when no singular temperature is found.
        if (singularT <= 0) return null;

        // One evaluation for the eigen-decomposition and the cubic form.
        evaluations++;
        var e = state.Evaluate(singularT, v);

        var evd = TryEvd(state.BuildQ(e));
        if (evd is null) return null;
        // Column 0 pairs with EigenValues[0], the value Lmin treats as the smallest eigenvalue.
        var dn = evd.EigenVectors.Column(0).ToArray();
        // The eigenvector's sign is arbitrary and Y is cubic in d, so a flip would change Y's
        // sign; aligning with the previous vector ties sign changes of Y to real roots.
        state.OrientAgainstPrevious(dn);

        return state.CubicForm(e, dn);
    }

    /// <summary>
    /// Symmetric eigen-decomposition with an explicit finiteness guard: a matrix with a
    /// non-finite entry yields null instead of being decomposed.
    /// </summary>
    private static Evd<double>? TryEvd(Matrix<double> q)
    {
        // Non-finite entries arise, for example, from a zero mole fraction on the diagonal of Q or
        // a zero a_m.
        foreach (var value in q.Enumerate())
        {
            if (!double.IsFinite(value)) return null;
        }

        try
        {
            return q.Evd(Symmetricity.Symmetric);
        }
        catch (IndexOutOfRangeException)
        {
            // A failed decomposition counts as numerical (no root).
            return null;
        }
    }

    /// <summary>
    /// Finds the highest temperature at which the smallest eigenvalue of Q vanishes at
    /// volume <paramref name="v"/>, or 0 when none is found.
    ///
    /// <para>
    /// <b>Case A.</b> When the previous singular temperature lies inside the window and
    /// λ_min stays positive above it, the scan starts just above the previous result.
    /// </para>
    ///
    /// <para>
    /// <b>Case B.</b> Otherwise the scan walks down from the upper ceiling.
    /// </para>
    /// </summary>
    private double SolveSingularTemperature(SolverState state, double v, ref int evaluations)
    {
        var tMax = Math.Min(1.5 * state.TcMax, EosBounds.Temperature.Max);
        var tMin = Math.Max(0.25 * state.TcMin, EosBounds.Temperature.Min);
        // Example: component Tc of 300 K and 600 K give tMin = 75 K, tMax = 900 K and dT = 825/60
        // = 13.75 K, unless the EOS bounds clip the window.
        var dT = (tMax - tMin) / _temperatureSubdivisions;
        var localEvals = 0;
        double Lmin(double t)
        {
            localEvals++;
            var e = state.Evaluate(t, v);
            var lmin = TryEvd(state.BuildQ(e));
            if (lmin is null) return double.NaN;
            return lmin.EigenValues[0].Real;
        }

        // Case A: continue from the previous singular temperature when available.
        var root = 0.0;
        // LastSingularT is 0 after a reset or a failed search, which fails t0 > tMin and forces
        // Case B.
        if (state.LastSingularT is var t0 && t0 > tMin && t0 < tMax)
        {
            // Starting two steps above the previous result keeps a root that drifted slightly
            // upward inside the first bracket.
            var tlo = Math.Min(t0 + 2 * dT, tMax);
            var caseAAbove = true;
            var upper = tMax;
            // Case A applies only if λ_min is positive at every coarse sample, taken every 4·dT
            // from tMax down to tlo; a non-positive or NaN sample means a higher root may exist.
            while (caseAAbove && upper > tlo)
            {
                caseAAbove = Lmin(upper) > 0;
                upper -= 4 * dT;
            }
            if (caseAAbove)
            {
                root = ScanDownForHighestRoot(tlo, tMin, dT, Lmin);
            }
        }

        // Case B: walk down from the upper ceiling until a bracket appears.
        if (root == 0.0)
        {
            root = ScanDownForHighestRoot(tMax, tMin, dT, Lmin);
        }

        // Stored even when 0, which sends the next call to Case B.
        state.LastSingularT = root;
        evaluations += localEvals;
        return root;
    }

    private double ScanDownForHighestRoot(double ceiling, double tLow, double dT, Func<double, double> lambdaMin)
    {
        var thi = ceiling;
        var fhi = lambdaMin(thi);
        // The half-step slack includes tLow despite floating-point drift.
        for (var tlo = ceiling - dT; tlo > tLow - dT / 2; tlo -= dT)
        {
            var flo = lambdaMin(tlo);
            // A NaN anywhere ends the search with 0 instead of skipping the point.
            if (double.IsNaN(fhi) || double.IsNaN(flo)) return 0;
            // Only a drop from positive to non-positive while descending counts, so the first
            // bracket found holds the highest such crossing.
            if (fhi > 0 && flo <= 0)
            {
                var tlowerBound = tlo;
                var thigherBound = thi;
                try
                {
                    if (Brent.TryFindRoot(lambdaMin, tlowerBound, thigherBound, accuracy: 1e-7,
                            maxIterations: _maxIterations, out double roved))
                    {
                        return roved;
                    }
                }
                catch (ArithmeticException)
                {
                    return 0;
                }
                // If Brent fails in the first bracket, lower brackets are not tried.
                return 0;
            }
            thi = tlo;
            fhi = flo;
        }
        return 0;
    }

    /// <summary>
    /// Mutable per-solve state. Owns pre-allocated scratch buffers and the continuity
    /// memory of the eigenvector and the singular temperature.
    /// </summary>
    private sealed partial class SolverState
    {
        /// <summary>
        /// Per-(T, v) evaluation: the mixture attraction terms and the volume functions
        /// used by Q and the cubic form.
        /// </summary>
        public readonly struct Evaluation
        {
            public required double T { get; init; }
            public required double[,] Aij { get; init; }
            public required double Am { get; init; }
            public required double[] Alpha { get; init; }
            public required double F1 { get; init; }
            public required double F3 { get; init; }
            public required double F4 { get; init; }
            public required double F5 { get; init; }
            public required double F6 { get; init; }
        }

        private readonly CubicEoS _eos;
        private readonly Mixture _mixture;
        private readonly int[] _active;
        private readonly double[] _z;
        private readonly double[,] _kij;
        private readonly double[] _beta;
        private readonly double _delta1;
        private readonly double _delta2;

        public double Bm { get; }
        public double TcMin { get; }
        public double TcMax { get; }

        private double[]? _previousDn;

        public double LastSingularT { get; set; }

        private readonly double[] _aCompact;
        private readonly double[,] _aijScratch;
        private readonly double[] _rowSumScratch;
        private readonly double[] _alphaScratch;

        /// <summary>
        /// Compacts the mixture to its present components (z_i &gt; 0), so the 1/z_i terms of Q
        /// and the cubic form stay finite, and takes β_i = b_i/b_m and the cubic's δ1, δ2 from
        /// v² + u·b·v + w·b² = (v + δ1·b)(v + δ2·b).
        /// </summary>
        public SolverState(CubicEoS eos, Mixture mixture)
        {
            _eos = eos;
            _mixture = mixture;
            var zFull = mixture.MoleFractionsArray;
            var components = mixture.ComponentsArray;
            _active = Enumerable.Range(0, zFull.Length).Where(i => zFull[i] > 0).ToArray();
            var n = _active.Length;
            _z = new double[n];
            _kij = new double[n, n];
            _beta = new double[n];
            var bFull = eos.ComponentB();
            var kFull = eos.Kij;
            TcMin = double.PositiveInfinity;
            TcMax = 0;
            for (var idx = 0; idx < n; idx++)
            {
                var i = _active[idx];
                _z[idx] = zFull[i];
                Bm += zFull[i] * bFull[i];
                TcMin = Math.Min(TcMin, components[i].Tc);
                TcMax = Math.Max(TcMax, components[i].Tc);
                for (var jdx = 0; jdx < n; jdx++)
                {
                    _kij[idx, jdx] = kFull is null ? 0 : kFull[i, _active[jdx]];
                }
            }
            for (var idx = 0; idx < n; idx++)
            {
                _beta[idx] = bFull[_active[idx]] / Bm;
            }
            _delta1 = eos.Equation.Delta1;
            _delta2 = eos.Equation.Delta2;
            _aCompact = new double[n];
            _aijScratch = new double[n, n];
            _rowSumScratch = new double[n];
            _alphaScratch = new double[n];
        }

        public void ResetContinuity()
        {
            _previousDn = null;
            LastSingularT = 0;
        }

        /// <summary>
        /// Orients the eigenvector consistently with the previous evaluation so
        /// the cubic form's sign doesn't flip between consecutive scan steps.
        /// </summary>
        public void OrientAgainstPrevious(double[] dn)
        {
            if (_previousDn is not null)
            {
                var dot = 0.0;
                for (var i = 0; i < dn.Length; i++)
                {
                    dot += dn[i] * _previousDn[i];
                }
                // Flip when pointing against the previous eigenvector.
                if (dot < 0)
                {
                    for (var i = 0; i < dn.Length; i++)
                    {
                        dn[i] = -dn[i];
                    }
                }
            }
            // The array is kept by reference; each caller passes a freshly built array.
            _previousDn = dn;
        }

        public Evaluation Evaluate(double t, double v)
        {
            var n = _z.Length;

            var aiFull = _eos.ComponentA(t);
            for (var idx = 0; idx < n; idx++)
            {
                _aCompact[idx] = aiFull[_active[idx]];
            }

            // Aij and Alpha of the returned Evaluation point at shared scratch buffers, so an
            // Evaluation is valid only until the next Evaluate call.
            var aij = _aijScratch;
            var rowSum = _rowSumScratch;
            VanDerWaalsMixing.FillAij(_aCompact, _kij, _z, aij, rowSum, out var am);
            var alpha = _alphaScratch;
            for (var idx = 0; idx < n; idx++)
            {
                // Division by a zero a_m yields non-finite alpha, which TryEvd rejects.
                alpha[idx] = rowSum[idx] / am;
            }

            // Reduced volume v/b_m; the scan floor of 1.3 keeps it above 1, so F1 = 1/(v2b − 1)
            // stays finite, at most 1/0.3 ≈ 3.33.
            var v2b = v / Bm;
            // δ1 and δ2 must differ, since every volume function divides by their difference.
            var difdel = _delta1 - _delta2;
            var vd1 = _delta1 / (v2b + _delta1);
            var vd2 = _delta2 / (v2b + _delta2);
            var bv1x = 1 / (v2b - 1);
            var f3 = 2 / difdel * (vd1 - vd2);
            var f6 = 2 / difdel * Math.Log((v2b + _delta1) / (v2b + _delta2));

            // F5 holds the logarithmic term and F6 is f3 minus it; BuildQ and CubicForm read them
            // under these names.
            return new Evaluation
            {
                T = t,
                Aij = aij,
                Am = am,
                Alpha = alpha,
                F1 = bv1x,
                F3 = 1 / difdel * (vd1 * vd1 - vd2 * vd2),
                F4 = 1 / difdel * (vd1 * vd1 * vd1 - vd2 * vd2 * vd2),
                F5 = f6,
                F6 = f3 - f6,
            };
        }

        /// <summary>
        /// The symmetric matrix Q whose smallest eigenvalue vanishes on the critical locus;
        /// filled from its upper triangle.
        /// </summary>
        public Matrix<double> BuildQ(in Evaluation e)
        {
            var n = _z.Length;
            var amRatio = e.Am / Bm;
            var q = Matrix<double>.Build.Dense(n, n);
            for (var i = 0; i < n; i++)
            {
                // Only j ≥ i is computed and mirrored, so Q is exactly symmetric as the symmetric
                // eigen-decomposition assumes.
                for (var j = i; j < n; j++)
                {
                    var value = R * e.T * (
                                    ((i == j ? 1 / _z[i] : 0) + (_beta[i] + _beta[j]) * e.F1)
                                    + _beta[i] * _beta[j] * e.F1 * e.F1)
                              + amRatio * (
                                    _beta[i] * _beta[j] * e.F3
                                    - e.Aij[i, j] / e.Am * e.F5
                                    + (_beta[i] * _beta[j] - e.Alpha[i] * _beta[j] - e.Alpha[j] * _beta[i]) * e.F6);
                    q[i, j] = value;
                    q[j, i] = value;
                }
            }
            return q;
        }

        /// <summary>
        /// The cubic form Y(d) of the third composition derivatives along the eigenvector
        /// <paramref name="dn"/>; it vanishes at the critical point.
        /// </summary>
        public double CubicForm(in Evaluation e, double[] dn)
        {
            var n = _z.Length;
            var grad1 = 0.0;
            var sumCubed = 0.0;
            var beta = 0.0;
            var alpha = 0.0;
            var aijSum = 0.0;
            for (var i = 0; i < n; i++)
            {
                grad1 += dn[i];
                // Each cube is divided by z_i squared, so small mole fractions weigh heavily.
                sumCubed += dn[i] * dn[i] * dn[i] / (_z[i] * _z[i]);
                beta += _beta[i] * dn[i];
                alpha += e.Alpha[i] * dn[i];
                for (var j = 0; j < n; j++)
                {
                    aijSum += e.Aij[i, j] * dn[i] * dn[j];
                }
            }
            aijSum /= e.Am;
            var betaG = beta * e.F1;

            return R * e.T * (-sumCubed + 3 * grad1 * betaG * betaG + 2 * betaG * betaG * betaG)
                 + e.Am / Bm * (
                        3 * beta * beta * (2 * alpha - beta) * (e.F3 + e.F6)
                        - 2 * beta * beta * beta * e.F4
                        - 3 * beta * aijSum * e.F6);
        }

        public double Pressure(double t, double v)
        {
            return _eos.Pressure(t, v, _mixture);
        }

    }
}
