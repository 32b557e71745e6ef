/*
 * Computes the dimensionless width and length of a fracture fed by unit injection, where flux
 * along the fracture is minus the gradient of width to the fourth power, with optional
 * square-root-of-time leakoff. March validates its inputs, starts at one millionth of the end
 * time, and hands the sorted sample times to an Integration instance. That instance seeds its
 * cells from a self-similar no-loss profile built by SimilarityProfile and CellAverages, then
 * steps time geometrically, retrying with halved steps on failure. Each step solves the cell
 * openings and the new length together by Newton's method, using a finite-difference Jacobian,
 * Solve and a halving line search. The cell count stays fixed while the mesh stretches with the
 * length, so Overlap remaps old volumes and LeakCells integrates leakoff over the recorded tip
 * history.
 */
using System.Globalization;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Frac.Geometry;

/// <summary>
/// Cell-centred finite-volume march of Nordgren's PKN equation on dimensionless
/// variables, with or without leakoff, started from the no-loss similarity profile.
/// </summary>
internal static class NordgrenNumericalSolver
{
    /// <summary>
    /// Mesh size used by the two-argument At.
    /// </summary>
    internal const int ProductionCells = 32;
    internal const double ProductionStepRatio = 0.08;
    /// <summary>
    /// The march starts at endTime times this fraction: endTime 1 starts at 1e-6, and at 8% growth
    /// per step reaching 1 takes about ln(1e6)/ln(1.08) ≈ 180 steps.
    /// </summary>
    internal const double StartupFraction = 1e-6;
    /// <summary>
    /// Prefactor of the no-leakoff length law L = 1.32084459 t^0.8; it sets the initial length and
    /// is the tip position h of the similarity profile in xi.
    /// </summary>
    internal const double NoLossLengthEigenvalue = 1.32084459;
    internal const double NoLossWellWidthEigenvalue = 1.00513554;
    internal const double LargeTimeLengthCoefficient = 0.6366197723675814;
    internal const double LargeTimeWellWidthCoefficient = 0.7978845608028654;

    /// <summary>
    /// The similarity ODE step is capped at h divided by this count, so the profile takes roughly
    /// 6,000 steps or more.
    /// </summary>
    private const int ProfileSteps = 6_000;
    /// <summary>
    /// Newton stops once the largest residual entry is below ResidualTolerance, but a step whose
    /// iterations run out is still kept if it ends at or below AcceptResidual; ResidualTolerance is
    /// also the relative tolerance for matching sample times.
    /// </summary>
    private const double ResidualTolerance = 1e-8;
    private const double AcceptResidual = 1e-6;
    private const int NewtonIterations = 14;
    private const int LineSearchCuts = 14;
    private const int StepHalves = 10;

    /// <summary>
    /// Six-point Gauss–Legendre nodes on [-1, 1], paired with GaussWeights; LeakCells maps them
    /// onto each tip-history segment.
    /// </summary>
    private static readonly double[] GaussNodes =
    {
        -0.9324695142031520, -0.6612093864662645, -0.2386191860831969,
         0.2386191860831969, 0.6612093864662645, 0.9324695142031520
    };

    private static readonly double[] GaussWeights =
    {
        0.1713244923791704, 0.3607615730481386, 0.4679139345726910,
        0.4679139345726910, 0.3607615730481386, 0.1713244923791704
    };

    /// <summary>
    /// Snapshot at one march time: Stored is the current fracture volume, LeakedSinceStart the
    /// leakoff accumulated after StartTime, and WellWidth the width extrapolated to x = 0.
    /// </summary>
    internal readonly record struct NordgrenNumericalState(
        double Time,
        double Length,
        double WellWidth,
        double Stored,
        double LeakedSinceStart,
        double StoredAtStart,
        double StartTime)
    {
        /// <summary>
        /// Injection rate is 1, so injected volume equals elapsed time and a conserving march keeps
        /// this near zero: Stored 0.95, leaked 0.05, StoredAtStart 1e-6, Time 1 and StartTime 1e-6
        /// give 0.
        /// </summary>
        internal double MassError => Stored + LeakedSinceStart - StoredAtStart - (Time - StartTime);
    }

    /// <summary>Marches and returns the exact state at <paramref name="time"/>.</summary>
    internal static NordgrenNumericalState At(double time, bool leakoff) =>
        At(time, ProductionCells, ProductionStepRatio, leakoff);

    /// <summary>
    /// Requests a single sample at the end time and returns it; that sample always passes March's
    /// filter.
    /// </summary>
    internal static NordgrenNumericalState At(double time, int cells, double stepRatio, bool leakoff) =>
        March(time, [time], cells, stepRatio, leakoff)[0];

    /// <summary>Marches once through all exact sample times and returns those states in order.</summary>
    internal static NordgrenNumericalState[] March(
        double endTime,
        IReadOnlyList<double> sampleTimes,
        int cells,
        double stepRatio,
        bool leakoff)
    {
        if (cells < 8)
            throw new ArgumentOutOfRangeException(nameof(cells), cells, "The mesh needs at least 8 cells.");
        if (!(stepRatio > 0.0 && stepRatio < 1.0))
            throw new ArgumentOutOfRangeException(nameof(stepRatio), stepRatio, "The relative time step must lie in (0, 1).");
        if (!(endTime > 0.0) || double.IsInfinity(endTime))
            throw new ArgumentOutOfRangeException(nameof(endTime), endTime, "Dimensionless time must be positive and finite.");

        var startTime = endTime * StartupFraction;
        // Samples outside [startTime, endTime], widened by a relative 1e-12 for rounding, are
        // dropped without error and the rest are sorted. Duplicates stay, so the result can be
        // shorter than sampleTimes and is in time order, not input order.
        var times = sampleTimes
            .Where(t => t >= startTime * (1.0 - 1e-12) && t <= endTime * (1.0 + 1e-12))
            .Order()
            .ToArray();

        return new Integration(cells, stepRatio, leakoff, startTime).Run(endTime, times);
    }

    /// <summary>Three-point Lagrange extrapolation from cell centres to the wellbore.</summary>
    internal static double WellboreWidth(ReadOnlySpan<double> width)
    {
        // In units where the fracture length is 1, cell centres sit at h, 3h and 5h. The Lagrange
        // basis at x = 0 gives l1 = 15/8, l2 = -5/4 and l3 = 3/8 for any cell count, since h
        // cancels, and these weights sum to 1.
        var h = 0.5 / width.Length;
        var x1 = h;
        var x2 = 3.0 * h;
        var x3 = 5.0 * h;
        var l1 = x2 * x3 / ((x1 - x2) * (x1 - x3));
        var l2 = x1 * x3 / ((x2 - x1) * (x2 - x3));
        var l3 = x1 * x2 / ((x3 - x1) * (x3 - x2));
        return l1 * width[0] + l2 * width[1] + l3 * width[2];
    }

    /// <summary>
    /// Relative perturbation for finite-difference derivatives, falling back to a larger
    /// step when the relative one vanishes or is lost in rounding.
    /// </summary>
    private static double RelativeStep(double value)
    {
        // Example: value 2 gives 2e-6, while value 0 gives step 0, so the fallback 1e-300 × 1e-4 =
        // 1e-304 is used.
        var magnitude = Math.Abs(value);
        var step = magnitude * 1e-6;
        if (step == 0.0 || magnitude + step == magnitude)
            step = Math.Max(magnitude, 1e-300) * 1e-4;

        return step;
    }

    /// <summary>Solves <c>J·delta = -residual</c> by Gaussian elimination with partial pivoting.</summary>
    private static bool Solve(double[,] jacobian, double[] residual, double[] delta)
    {
        // The negated right-hand side goes into a copy, so residual is left intact; jacobian is
        // reduced in place and cannot be reused after the call.
        var n = residual.Length;
        var rhs = new double[n];
        for (var i = 0; i < n; i++)
            rhs[i] = -residual[i];

        for (var k = 0; k < n; k++)
        {
            var pivot = k;
            var largest = Math.Abs(jacobian[k, k]);
            for (var row = k + 1; row < n; row++)
            {
                var candidate = Math.Abs(jacobian[row, k]);
                if (candidate > largest)
                {
                    largest = candidate;
                    pivot = row;
                }
            }

            // A column whose largest remaining entry is below 1e-30 counts as singular, and
            // TryStep then gives up on the step.
            if (largest < 1e-30)
                return false;

            if (pivot != k)
            {
                for (var column = k; column < n; column++)
                    (jacobian[k, column], jacobian[pivot, column]) = (jacobian[pivot, column], jacobian[k, column]);

                (rhs[k], rhs[pivot]) = (rhs[pivot], rhs[k]);
            }

            var diagonal = jacobian[k, k];
            for (var row = k + 1; row < n; row++)
            {
                var factor = jacobian[row, k] / diagonal;
                rhs[row] -= factor * rhs[k];
                for (var column = k + 1; column < n; column++)
                    jacobian[row, column] -= factor * jacobian[k, column];
            }
        }

        // Back substitution on the upper-triangular remainder fills every entry of delta.
        for (var row = n - 1; row >= 0; row--)
        {
            var sum = rhs[row];
            for (var column = row + 1; column < n; column++)
                sum -= jacobian[row, column] * delta[column];

            delta[row] = sum / jacobian[row, row];
        }

        return true;
    }

    private static double MaxAbs(double[] values)
    {
        var largest = 0.0;
        foreach (var value in values)
        {
            var magnitude = Math.Abs(value);
            if (magnitude > largest)
                largest = magnitude;
        }

        return largest;
    }

    /// <summary>
    /// Mutable state for one March call: cell widths and their fourth powers on _cells equal cells
    /// spanning [0, _length], plus the tip history used for leakoff.
    /// </summary>
    private sealed class Integration
    {
        private readonly int _cells;
        private readonly double _stepRatio;
        private readonly bool _leakoff;
        private readonly double[] _width;
        /// <summary>
        /// Fourth power of _width. Newton solves for these values, and _width is rederived from
        /// them on each accepted step.
        /// </summary>
        private readonly double[] _opening;
        /// <summary>
        /// Each accepted step appends its time and length, so consecutive knots bound the stretch
        /// of tip path that OpeningTime interpolates.
        /// </summary>
        private readonly List<double> _knotTime = [];
        private readonly List<double> _knotLength = [];

        private double _time;
        private double _length;
        private double _leaked;
        private readonly double _storedAtStart;
        private readonly double _startTime;

        internal Integration(int cells, double stepRatio, bool leakoff, double startTime)
        {
            _cells = cells;
            _stepRatio = stepRatio;
            _leakoff = leakoff;
            _startTime = startTime;
            _time = startTime;
            // Initial length and widths come from the no-loss similarity solution at startTime,
            // with x scaling as t^0.8 and width as t^0.2.
            _length = NoLossLengthEigenvalue * Math.Pow(startTime, 0.8);

            var profile = SimilarityProfile();
            var averages = CellAverages(profile, cells);
            _width = new double[cells];
            _opening = new double[cells];
            var scale = Math.Pow(startTime, 0.2);
            for (var i = 0; i < cells; i++)
            {
                _width[i] = averages[i] * scale;
                _opening[i] = Math.Pow(_width[i], 4.0);
            }

            _knotTime.Add(_time);
            _knotLength.Add(_length);
            _storedAtStart = Stored();
        }

        internal NordgrenNumericalState[] Run(double endTime, double[] samples)
        {
            var found = new List<NordgrenNumericalState>(samples.Length);
            var next = 0;
            Capture(samples, found, ref next);

            var attempts = 0;
            while (_time < endTime * (1.0 - 1e-12) && next < samples.Length)
            {
                // Each loop pass counts as an attempt, which bounds the march to 20,000 advances.
                if (++attempts > 20_000)
                    throw Failed(_time);

                var target = Math.Min(samples[next], endTime);
                // Time grows by at most the step ratio but is clipped to land exactly on the next
                // sample or the end time. For example, t = 1e-3 with ratio 0.08 proposes 1.08e-3
                // unless a sample lies closer.
                var tNew = Math.Min(_time * (1.0 + _stepRatio), target);
                var advanced = false;
                for (var halves = 0; halves < StepHalves; halves++)
                {
                    if (TryStep(tNew))
                    {
                        advanced = true;
                        break;
                    }

                    // A failed step is retried with its increment halved, up to StepHalves tries,
                    // before the march throws.
                    tNew = _time + (tNew - _time) * 0.5;
                }

                if (!advanced)
                    throw Failed(_time);

                Capture(samples, found, ref next);
            }

            // Any sample that was not captured raises the convergence exception instead of
            // returning a partial list.
            if (found.Count != samples.Length)
                throw Failed(_time);

            return [.. found];
        }

        private void Capture(double[] samples, List<NordgrenNumericalState> found, ref int next)
        {
            var stored = Stored();
            var width = WellboreWidth(_width);
            // Captures every sample within a relative 1e-8 of the current time, so duplicate
            // sample times each get an entry holding the same state.
            while (next < samples.Length && Math.Abs(_time - samples[next]) <= ResidualTolerance * Math.Max(samples[next], 1e-30))
            {
                found.Add(new NordgrenNumericalState(_time, _length, width, stored, _leaked, _storedAtStart, _startTime));
                next++;
            }
        }

        private double Stored()
        {
            double sum = 0.0;
            for (var i = 0; i < _cells; i++)
                sum += _width[i];

            return sum * _length / _cells;
        }

        private bool TryStep(double tNew)
        {
            var ng = _cells;
            var dt = tNew - _time;
            var ratio = tNew / _time;
            // Initial Newton guess: length grows as ratio^0.7 and openings as ratio^0.56, floored
            // at 1e-30 so every opening starts positive.
            var lNew = _length * Math.Pow(ratio, 0.7);

            var guess = new double[ng];
            var exponent = Math.Pow(ratio, 0.56);
            for (var i = 0; i < ng; i++) guess[i] = Math.Max(_opening[i] * exponent, 1e-30);

            var fluxOld = Fluxes(_opening, _length);
            var dx = _length / ng;
            var interpolated = new double[ng];
            // Old-time half of a trapezoidal update: each cell width plus half a step of net
            // inflow from the old fluxes. Residual adds the new-time half.
            for (var i = 0; i < ng; i++)
                interpolated[i] = _width[i] + 0.5 * dt * (fluxOld[i] - fluxOld[i + 1]) / dx;

            // These widths sit on the old mesh, so Overlap turns them into volumes on the trial
            // mesh of length lNew, and cells past the old tip receive nothing.
            var nextWidth = Overlap(lNew, interpolated, _length);
            var nextLeaked = LeakCells(lNew, tNew);
            var residual = Residual(guess, lNew, tNew, nextWidth, nextLeaked);
            var norm = MaxAbs(residual);

            var delta = new double[ng + 1];
            // The ng openings and the new length are the unknowns, giving ng + 1 rows: ng cell
            // volume balances and one tip condition.
            for (var iteration = 0; iteration < NewtonIterations && norm >= ResidualTolerance; iteration++)
            {
                var jacobian = new double[ng + 1, ng + 1];
                var buffer = new double[ng];
                // Forward-difference columns for the openings. The remapped volumes and leakoff do
                // not depend on openings, so they are reused here.
                for (var column = 0; column < ng; column++)
                {
                    var perturbation = RelativeStep(guess[column]);
                    Array.Copy(guess, buffer, ng);
                    buffer[column] += perturbation;
                    var perturbed = Residual(buffer, lNew, tNew, nextWidth, nextLeaked);
                    for (var row = 0; row <= ng; row++)
                        jacobian[row, column] = (perturbed[row] - residual[row]) / perturbation;
                }

                // The length column needs Overlap and LeakCells recomputed, because the trial mesh
                // and the leakoff segment both move with length.
                var perturbationLength = RelativeStep(lNew);
                var widthAtPerturbation = Overlap(lNew + perturbationLength, interpolated, _length);
                var leakedAtPerturbation = LeakCells(lNew + perturbationLength, tNew);
                var perturbedLength = Residual(guess, lNew + perturbationLength, tNew, widthAtPerturbation, leakedAtPerturbation);
                for (var row = 0; row <= ng; row++)
                    jacobian[row, ng] = (perturbedLength[row] - residual[row]) / perturbationLength;

                if (!Solve(jacobian, residual, delta))
                    return false;

                var accepted = false;
                var scale = 1.0;
                // Backtracking halves the Newton step up to LineSearchCuts times. It accepts the
                // first candidate that keeps every opening positive, extends the fracture beyond
                // its old length and lowers the residual norm.
                for (var backtrack = 0; backtrack < LineSearchCuts; backtrack++)
                {
                    var candidate = new double[ng];
                    var positive = true;
                    for (var i = 0; i < ng; i++)
                    {
                        candidate[i] = guess[i] + scale * delta[i];
                        positive &= candidate[i] > 0.0;
                    }

                    var candidateLength = lNew + scale * delta[ng];
                    if (positive && candidateLength > _length * (1.0 + 1e-12) && double.IsFinite(candidateLength))
                    {
                        double[] candidateWidth;
                        double[] candidateLeaked;
                        // When damping leaves the length effectively unchanged, the remapped
                        // volumes and leakoff for lNew are reused rather than recomputed.
                        if (Math.Abs(candidateLength - lNew) <= 1e-14 * lNew)
                        {
                            candidateWidth = nextWidth;
                            candidateLeaked = nextLeaked;
                        }
                        else
                        {
                            candidateWidth = Overlap(candidateLength, interpolated, _length);
                            candidateLeaked = LeakCells(candidateLength, tNew);
                        }

                        var candidateResidual = Residual(candidate, candidateLength, tNew, candidateWidth, candidateLeaked);
                        var candidateNorm = MaxAbs(candidateResidual);
                        if (double.IsFinite(candidateNorm) && candidateNorm < norm)
                        {
                            guess = candidate;
                            lNew = candidateLength;
                            residual = candidateResidual;
                            norm = candidateNorm;
                            nextWidth = candidateWidth;
                            nextLeaked = candidateLeaked;
                            accepted = true;
                            break;
                        }
                    }

                    scale *= 0.5;
                }

                if (!accepted)
                    return false;
            }

            // Newton may stop on the iteration count, and the step is kept only if the residual is
            // within AcceptResidual.
            if (norm > AcceptResidual)
                return false;

            // Commits the openings and length, records the new tip knot, and adds this step's
            // leakoff increment to the running total.
            for (var i = 0; i < ng; i++)
            {
                _opening[i] = guess[i];
                _width[i] = Math.Pow(guess[i], 0.25);
            }
            _length = lNew;
            _time = tNew;
            _knotTime.Add(_time);
            _knotLength.Add(_length);
            double leakedStep = 0.0;
            for (var i = 0; i < ng; i++)
                leakedStep += nextLeaked[i];
            _leaked += leakedStep;
            return true;
        }

        private double[] Residual(double[] opening, double length, double tNew, double[] volume, double[] leaked)
        {
            var ng = _cells;
            var dt = tNew - _time;
            var dx = length / ng;
            var flux = Fluxes(opening, length);
            // Local growth exponent of length over the step, making the tip speed exponent ×
            // length / tNew. Length rising 5.6% while time rises 8% gives ln(1.056)/ln(1.08) ≈
            // 0.708.
            var exponent = Math.Log(length / _length) / Math.Log(tNew / _time);
            // Average over the last cell of the tip asymptote width = (3 V s / 4)^(1/3), with V
            // the tip speed and s the distance from the tip. Here 0.75 is the mean of s^(1/3) over
            // [0, dx] divided by dx^(1/3). SimilarityProfile seeds its start from the same
            // asymptote with V = 0.8 h t^-0.2.
            var dcLimit = 0.75 * Math.Pow(3.0 * exponent * length / tNew / 4.0, 1.0 / 3.0) * Math.Pow(dx, 1.0 / 3.0);
            var denominatorFloor = Math.Max(dcLimit, 1e-30);

            var residual = new double[ng + 1];
            for (var i = 0; i < ng; i++)
            {
                var width = Math.Pow(opening[i], 0.25);
                // Cell volume balance: new volume minus remapped old volume (which includes the
                // old-flux half), minus the new-flux half, plus the step's leakoff, all divided by
                // dt.
                residual[i] = (width * dx - volume[i] - 0.5 * dt * (flux[i] - flux[i + 1]) + leaked[i]) / dt;
            }

            // Tip row: relative mismatch between the last cell's width and dcLimit. This row is
            // what lets Newton determine the length.
            residual[ng] = (Math.Pow(opening[ng - 1], 0.25) - dcLimit) / denominatorFloor;
            return residual;
        }

        private double[] Fluxes(double[] opening, double length)
        {
            var ng = _cells;
            var flux = new double[ng + 1];
            // Unit injection enters through the wellbore face and nothing leaves through the tip
            // face. Interior faces carry minus the finite-difference gradient of the opening.
            flux[0] = 1.0;
            flux[ng] = 0.0;
            var dx = length / ng;
            for (var boundary = 1; boundary < ng; boundary++)
                flux[boundary] = (opening[boundary - 1] - opening[boundary]) / dx;

            return flux;
        }

        /// <summary>
        /// Conservative remap: each target cell sums source width times overlap length, giving a
        /// volume, not a width. For example, with source length 1, target length 1.2 and 4 cells,
        /// target cell [0, 0.3] takes 0.25 of source cell 0 and 0.05 of cell 1.
        /// </summary>
        private double[] Overlap(double length, double[] sourceWidth, double sourceLength)
        {
            var ng = _cells;
            var source = sourceLength / ng;
            var target = length / ng;
            var result = new double[ng];
            var outer = 0;
            var inner = 0;
            while (outer < ng && inner < ng)
            {
                var left = Math.Max(outer * target, inner * source);
                var right = Math.Min((outer + 1) * target, (inner + 1) * source);
                if (right > left)
                    result[outer] += sourceWidth[inner] * (right - left);

                // Two-pointer sweep that advances whichever cell ends first and stops when either
                // mesh runs out, so target cells beyond sourceLength stay zero.
                if ((outer + 1) * target <= (inner + 1) * source)
                    outer++;
                else
                    inner++;
            }

            return result;
        }

        private double[] LeakCells(double length, double tNew)
        {
            var leaked = new double[_cells];
            if (!_leakoff)
                return leaked;

            var dx = length / _cells;
            // Integrates over x along the tip history, where each segment is a stretch of fracture
            // that opened between two known times.
            foreach (var (x0, x1, t0, t1) in Segments(length, tNew))
            {
                if (x1 <= x0 + 1e-30 * Math.Max(1.0, x1))
                    continue;

                var middle = 0.5 * (x0 + x1);
                var half = 0.5 * (x1 - x0);
                for (var q = 0; q < GaussNodes.Length; q++)
                {
                    var x = middle + half * GaussNodes[q];
                    if (x >= length)
                        continue;

                    var tau = OpeningTime(x, x0, x1, t0, t1);
                    // Leaked depth per unit length since opening is 2√(t − τ). Ground opened
                    // before _time counts only the increment from _time to tNew, while ground
                    // opened during the step counts from its own opening time.
                    var cumulative = 2.0 * Math.Sqrt(Math.Max(tNew - tau, 0.0));
                    if (tau < _time)
                        cumulative -= 2.0 * Math.Sqrt(Math.Max(_time - tau, 0.0));

                    // Quadrature points are binned into trial cells by position, and the last cell
                    // absorbs rounding at the tip.
                    var cell = Math.Min(_cells - 1, (int)(x / dx));
                    if (cell >= 0)
                        leaked[cell] += cumulative * GaussWeights[q] * half;
                }
            }

            return leaked;
        }

        private IEnumerable<(double X0, double X1, double T0, double T1)> Segments(double length, double tNew)
        {
            // Yields the initial fracture first, treated as opened from time 0, then one segment
            // per recorded step, then the trial step from the current length to the trial length.
            if (_knotLength[0] > 0.0)
                yield return (0.0, _knotLength[0], 0.0, _knotTime[0]);

            for (var i = 0; i < _knotTime.Count - 1; i++)
                yield return (_knotLength[i], _knotLength[i + 1], _knotTime[i], _knotTime[i + 1]);

            yield return (_length, length, _time, tNew);
        }

        private static double OpeningTime(double x, double x0, double x1, double t0, double t1)
        {
            if (x1 <= x0) return t1;
            // For the initial segment, opening times follow the t^0.8 no-loss law, inverted as τ =
            // t1 (x/x1)^1.25.
            if (t0 <= 0.0) return t1 * Math.Pow(x / x1, 1.25);
            // Otherwise the tip grows as a power law between the knots, x = x0 (t/t0)^p, inverted
            // for t. For example, x1/x0 = 1.056 with t1/t0 = 1.08 gives p ≈ 0.708.
            var log = Math.Log(x1 / x0) / Math.Log(t1 / t0);
            return t0 * Math.Pow(x / x0, 1.0 / log);
        }

        private static ConvergenceException Failed(double time) =>
            new(string.Create(CultureInfo.InvariantCulture, $"Nordgren's dimensionless PKN solution did not converge at t_D = {time:G6}."));
    }

    private readonly record struct Profile(double[] Xi, double[] Width);

    /// <summary>
    /// Integrates the similarity ODE by fourth-order Runge–Kutta from just inside the tip at xi = h
    /// inward to the wellbore at xi = 0, with zero width recorded at the tip.
    /// </summary>
    private static Profile SimilarityProfile()
    {
        const double h = NoLossLengthEigenvalue;
        var coefficient = Math.Pow(3.0 * h / 5.0, 1.0 / 3.0);
        var lowerCut = 1e-4;
        var xi = h - lowerCut;
        var width = coefficient * Math.Pow(lowerCut, 1.0 / 3.0);
        // Start values come from the tip asymptote width = c s^(1/3) with s = h − xi = 1e-4. Phi,
        // the xi-derivative of width^4, is −(4/3) c^4 s^(1/3).
        var phi = -Math.Pow(coefficient, 4.0) * (4.0 / 3.0) * Math.Pow(lowerCut, 1.0 / 3.0);

        var xs = new List<double> { h, xi };
        var ws = new List<double> { 0.0, width };

        while (xi > 0.0)
        {
            var dPhiDxi = phi / (4.0 * width * width * width);
            // The step is the smaller of h / ProfileSteps and a limit keeping the width change
            // near 0.2%. The last step is clipped to land exactly on xi = 0, which ends the loop.
            var signedH = -Math.Min(xi, h / ProfileSteps);
            if (dPhiDxi != 0.0)
                signedH = -Math.Min(-signedH, 0.002 * width / Math.Abs(dPhiDxi));
            if (xi + signedH < 0.0)
                signedH = -xi;

            Derivative(xi, width, phi, out var k1Width, out var k1Phi);
            Derivative(xi + 0.5 * signedH, width + 0.5 * signedH * k1Width, phi + 0.5 * signedH * k1Phi, out var k2Width, out var k2Phi);
            Derivative(xi + 0.5 * signedH, width + 0.5 * signedH * k2Width, phi + 0.5 * signedH * k2Phi, out var k3Width, out var k3Phi);
            Derivative(xi + signedH, width + signedH * k3Width, phi + signedH * k3Phi, out var k4Width, out var k4Phi);

            width += signedH / 6.0 * (k1Width + 2.0 * k2Width + 2.0 * k3Width + k4Width);
            phi += signedH / 6.0 * (k1Phi + 2.0 * k2Phi + 2.0 * k3Phi + k4Phi);
            xi += signedH;

            xs.Add(xi);
            ws.Add(width);
        }

        // Reverses so that xi ascends from 0 to h, as CellAverages and Interpolate expect.
        xs.Reverse();
        ws.Reverse();
        return new Profile(xs.ToArray(), ws.ToArray());
    }

    private static void Derivative(double xi, double width, double phi, out double dWidth, out double dPhi)
    {
        // Similarity ODE (width^4)'' = 0.2 width − 0.8 xi width', written as a first-order system
        // in width and phi.
        dWidth = phi / (4.0 * width * width * width);
        dPhi = 0.2 * width - 0.8 * xi * dWidth;
    }

    /// <summary>
    /// Cell means over equal cells of [0, h], using the trapezoid rule over the profile knots
    /// inside each cell plus interpolated end values. Because j only moves forward, each knot is
    /// visited once across all cells.
    /// </summary>
    private static double[] CellAverages(Profile profile, int cells)
    {
        var xs = profile.Xi;
        var ws = profile.Width;
        var xt = xs[^1];
        var result = new double[cells];
        var j = 0;
        for (var cell = 0; cell < cells; cell++)
        {
            var left = xt * cell / cells;
            var right = xt * (cell + 1) / cells;
            var integrationX = new List<double> { left };
            var integrationW = new List<double> { Interpolate(xs, ws, left) };
            while (j < xs.Length && xs[j] <= left) j++;
            while (j < xs.Length && xs[j] < right)
            {
                integrationX.Add(xs[j]);
                integrationW.Add(ws[j]);
                j++;
            }

            integrationX.Add(right);
            integrationW.Add(Interpolate(xs, ws, right));
            double sum = 0.0;
            for (var i = 1; i < integrationX.Count; i++)
                sum += 0.5 * (integrationW[i] + integrationW[i - 1]) * (integrationX[i] - integrationX[i - 1]);

            result[cell] = sum / (right - left);
        }

        return result;
    }

    /// <summary>
    /// Linear interpolation that clamps outside the knot range and scans from the start; an
    /// interval of zero width returns its right value.
    /// </summary>
    private static double Interpolate(double[] xi, double[] width, double x)
    {
        if (x <= xi[0])
            return width[0];
        if (x >= xi[^1])
            return width[^1];

        var right = 1;
        while (right < xi.Length && xi[right] < x) right++;
        var left = right - 1;
        var h = xi[right] - xi[left];
        if (h == 0.0)
            return width[right];

        var fraction = (x - xi[left]) / h;
        return width[left] + fraction * (width[right] - width[left]);
    }
}
