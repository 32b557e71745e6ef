using System.Runtime.CompilerServices;

namespace Mimebex.Numerics.RootFinding;

/// <summary>
/// Iterative root-finding and fixed-point solvers with convergence control.
/// </summary>
/// <remarks>
/// <para>
/// Provides these solver families:
/// <list type="bullet">
/// <item><description><strong>Fixed-point iteration</strong>
/// (<see cref="FixedPoint(Func{double, double}, double, SolverOptions?)"/>) -- for problems
/// of the form <c>x = g(x)</c>, with optional over/under-relaxation.</description></item>
/// <item><description><strong>Newton–Raphson</strong>
/// (<see cref="FindRootNewton(Func{double, double}, Func{double, double}, double, SolverOptions?)"/>)
/// -- quadratic convergence given an analytic derivative <c>f(x)/f'(x)</c>.</description></item>
/// <item><description><strong>Secant</strong>
/// (<see cref="FindRootSecant(Func{double, double}, double, double, SolverOptions?)"/>) --
/// derivative-free, superlinear convergence using two initial points.</description></item>
/// <item><description><strong>Brent</strong>
/// (<see cref="FindRoot(Func{double, double}, double, double, SolverOptions?)"/>) --
/// bracketing method on an interval whose endpoints have opposite signs.</description></item>
/// </list>
/// </para>
/// <para>
/// Results are reported as <see cref="SolverResult"/> records carrying the root value,
/// convergence flag, iteration count, final error, and optional per-iteration trajectory
/// (controlled by <see cref="SolverOptions.TrackHistory"/>).
/// </para>
/// </remarks>
public static class Solver
{
    /// <summary>
    /// This is the spacing of doubles at 1.0 (2^-52). It is not double.Epsilon, which is the
    /// smallest subnormal.
    /// </summary>
    private const double MachineEpsilon = 2.220446049250313e-16;

    #region Fixed-Point Solvers

    /// <summary>
    /// Finds the fixed point of <c>g(x)</c>, i.e. solves <c>x = g(x)</c>.
    /// </summary>
    /// <param name="g">The fixed-point function <c>g(x)</c>.</param>
    /// <param name="initialGuess">Initial guess for the fixed point.</param>
    /// <param name="options">Solver controls; defaults apply when <see langword="null"/>.</param>
    /// <returns>A <see cref="SolverResult"/> containing the fixed point.</returns>
    public static SolverResult FixedPoint(Func<double, double> g, double initialGuess, SolverOptions? options = null)
    {
        options ??= SolverOptions.Default;
        double x = initialGuess;
        // The initial guess is recorded first, so a converged history holds Iterations + 1 values.
        var history = options.TrackHistory ? new List<double> { x } : null;

        for (int i = 0; i < options.MaxIterations; i++)
        {
            double gx = g(x);

            // Under/over-relaxation; unity leaves the iterate undamped.
            if (options.Relaxation != 1.0)
                gx = (options.Relaxation * gx) + ((1.0 - options.Relaxation) * x);

            // Convergence is measured on the relaxed increment. For example, with α = 0.5, x = 1
            // and g(x) = 3, gx becomes 2 and the error is 1.
            double error = Math.Abs(gx - x);
            history?.Add(gx);
            options.OnIteration?.Invoke(i + 1, gx, error);

            if (error < options.Tolerance)
            {
                return new SolverResult
                {
                    Value = gx,
                    Converged = true,
                    Iterations = i + 1,
                    FinalError = error,
                    Method = "Fixed-Point",
                    History = history
                };
            }

            x = gx;
        }

        // The reported error is the unrelaxed increment |g(x) - x|, which costs one extra g
        // evaluation. It differs from the in-loop error whenever Relaxation is not 1. If
        // MaxIterations is zero or negative, the loop is skipped and Value is the initial guess.
        double lastError = Math.Abs(g(x) - x);
        return new SolverResult
        {
            Value = x,
            Converged = false,
            Iterations = options.MaxIterations,
            FinalError = lastError,
            Method = "Fixed-Point",
            History = history
        };
    }

    /// <summary>
    /// Finds a fixed point of <c>x = g(x)</c> with the iterate bounded to
    /// <c>[<paramref name="lowerBound"/>, <paramref name="upperBound"/>]</c> at every step.
    /// </summary>
    /// <param name="g">The fixed-point function <c>g(x)</c>.</param>
    /// <param name="initialGuess">Initial guess for the fixed point (clamped to the bounds).</param>
    /// <param name="lowerBound">Lower bound on the iterate.</param>
    /// <param name="upperBound">Upper bound on the iterate.</param>
    /// <param name="options">Solver controls; defaults apply when <see langword="null"/>.</param>
    /// <returns>A <see cref="SolverResult"/> containing the fixed point.</returns>
    public static SolverResult FixedPoint(Func<double, double> g, double initialGuess, double lowerBound, double upperBound, SolverOptions? options = null)
    {
        options ??= SolverOptions.Default;
        // Math.Clamp throws ArgumentException when lowerBound is greater than upperBound.
        double x = Math.Clamp(initialGuess, lowerBound, upperBound);
        var history = options.TrackHistory ? new List<double> { x } : null;

        for (int i = 0; i < options.MaxIterations; i++)
        {
            // g(x) is clamped before relaxation, and relaxation then blends two values that are
            // already inside the bounds.
            double gx = Math.Clamp(g(x), lowerBound, upperBound);

            // Under/over-relaxation; unity leaves the iterate undamped.
            if (options.Relaxation != 1.0)
            {
                gx = (options.Relaxation * gx) + ((1.0 - options.Relaxation) * x);
                // Re-clamps because over-relaxation can overshoot the bounds. For example, with
                // bounds [0, 1], x = 0.5, a clamped g of 1 and α = 1.5, the result is 1.5 - 0.25 =
                // 1.25, which is clamped back to 1.
                gx = Math.Clamp(gx, lowerBound, upperBound);
            }

            double error = Math.Abs(gx - x);
            history?.Add(gx);
            options.OnIteration?.Invoke(i + 1, gx, error);

            if (error < options.Tolerance)
            {
                return new SolverResult
                {
                    Value = gx,
                    Converged = true,
                    Iterations = i + 1,
                    FinalError = error,
                    Method = "Fixed-Point",
                    History = history
                };
            }

            x = gx;
        }

        // The unclamped g(x) is used here, so the reported error can exceed anything the clamped
        // loop produced.
        double lastError = Math.Abs(g(x) - x);
        return new SolverResult
        {
            Value = x,
            Converged = false,
            Iterations = options.MaxIterations,
            FinalError = lastError,
            Method = "Fixed-Point",
            History = history
        };
    }

    /// <summary>
    /// Allocation-free fixed-point iteration over a struct function, without relaxation or history.
    /// </summary>
    internal static FixedPointOutcome FixedPoint<TFunction>(in TFunction g, double initialGuess, double tolerance, int maxIterations)
        where TFunction : struct, IFixedPointFunction
    {
        double x = initialGuess;

        for (int i = 0; i < maxIterations; i++)
        {
            // Same stop rule as the delegate overload, without relaxation, history or callback.
            double gx = g.At(x);
            double error = Math.Abs(gx - x);

            if (error < tolerance)
            {
                return new FixedPointOutcome(gx, true, i + 1, error);
            }

            x = gx;
        }

        // One extra evaluation is used to report the final increment.
        return new FixedPointOutcome(x, false, maxIterations, Math.Abs(g.At(x) - x));
    }

    #endregion

    #region Newton-Raphson Solver

    /// <summary>
    /// Finds a root of <paramref name="f"/> using the Newton-Raphson method with an
    /// analytic derivative.
    /// </summary>
    /// <param name="f">The function <c>f(x)</c>.</param>
    /// <param name="df">The derivative <c>f'(x)</c>.</param>
    /// <param name="initialGuess">Initial guess for the root.</param>
    /// <param name="options">Solver controls; defaults apply when <see langword="null"/>.</param>
    /// <returns>A <see cref="SolverResult"/> containing the root.</returns>
    public static SolverResult FindRootNewton(Func<double, double> f, Func<double, double> df, double initialGuess, SolverOptions? options = null)
    {
        options ??= SolverOptions.Default;
        double x = initialGuess;
        var history = options.TrackHistory ? new List<double> { x } : null;

        for (int i = 0; i < options.MaxIterations; i++)
        {
            double fx = f(x);
            double error = Math.Abs(fx);

            // The residual is tested before each step, so Iterations counts derivative steps
            // actually taken. An initial guess that already meets the tolerance returns 0.
            if (error < options.Tolerance)
            {
                return new SolverResult
                {
                    Value = x,
                    Converged = true,
                    Iterations = i,
                    FinalError = error,
                    Method = "Newton-Raphson",
                    History = history
                };
            }

            double dfx = df(x);
            if (Math.Abs(dfx) < MachineEpsilon * 1e3)  // Avoid division by near-zero (~2.2e-13, 1000x machine epsilon)
            {
                throw new SolverException($"Newton-Raphson: derivative too small at x={x}. Cannot continue iteration.");
            }

            double xNew = x - (fx / dfx);
            history?.Add(xNew);
            // The error passed to the callback belongs to x before the step, not to xNew.
            options.OnIteration?.Invoke(i + 1, xNew, error);
            x = xNew;
        }

        return new SolverResult
        {
            Value = x,
            Converged = false,
            Iterations = options.MaxIterations,
            FinalError = Math.Abs(f(x)),
            Method = "Newton-Raphson",
            History = history
        };
    }

    /// <summary>
    /// Finds a root of <paramref name="f"/> using the Newton-Raphson method,
    /// bounded to the interval [<paramref name="lowerBound"/>, <paramref name="upperBound"/>].
    ///
    /// Newton steps are clamped to the bounds; if the derivative is near zero,
    /// the iterate is nudged forward by 1% of the interval instead.
    /// </summary>
    public static SolverResult FindRootNewton(
        Func<double, double> f,
        Func<double, double> df,
        double initialGuess,
        double lowerBound,
        double upperBound,
        SolverOptions? options = null)
    {
        options ??= SolverOptions.Default;
        double x = Math.Clamp(initialGuess, lowerBound, upperBound);
        var history = options.TrackHistory ? new List<double> { x } : null;

        for (int i = 0; i < options.MaxIterations; i++)
        {
            double fx = f(x);
            double error = Math.Abs(fx);

            if (error < options.Tolerance)
            {
                return new SolverResult
                {
                    Value = x,
                    Converged = true,
                    Iterations = i,
                    FinalError = error,
                    Method = "Newton-Raphson",
                    History = history
                };
            }

            double dfx = df(x);
            if (Math.Abs(dfx) < MachineEpsilon * 1e3)  // Avoid division by near-zero (~2.2e-13, 1000x machine epsilon)
            {
                // Derivative too small — nudge the iterate by 1% of the interval
                x = Math.Clamp(x + (0.01 * (upperBound - lowerBound)), lowerBound, upperBound);
                history?.Add(x);
                // Reports the residual of the iterate from before the nudge.
                options.OnIteration?.Invoke(i + 1, x, error);
                continue;
            }

            // The step is clamped, so iterates never leave [lowerBound, upperBound].
            double xNew = Math.Clamp(x - (fx / dfx), lowerBound, upperBound);
            history?.Add(xNew);
            options.OnIteration?.Invoke(i + 1, xNew, error);

            // A second stop test on the step size, which clamping at a bound can shrink.
            // FinalError is recomputed as |f(xNew)| so the residual is still reported.
            if (Math.Abs(xNew - x) < options.Tolerance)
            {
                return new SolverResult
                {
                    Value = xNew,
                    Converged = true,
                    Iterations = i + 1,
                    FinalError = Math.Abs(f(xNew)),
                    Method = "Newton-Raphson",
                    History = history
                };
            }

            x = xNew;
        }

        return new SolverResult
        {
            Value = x,
            Converged = false,
            Iterations = options.MaxIterations,
            FinalError = Math.Abs(f(x)),
            Method = "Newton-Raphson",
            History = history
        };
    }

    /// <summary>
    /// Allocation-free Newton-Raphson iteration over a struct function supplying its own derivative.
    /// </summary>
    internal static NewtonOutcome FindRootNewton<TFunction>(in TFunction f, double initialGuess, double tolerance, int maxIterations)
        where TFunction : struct, INewtonFunction
    {
        double x = initialGuess;

        for (int i = 0; i < maxIterations; i++)
        {
            double fx = f.At(x);
            double error = Math.Abs(fx);

            if (error < tolerance)
            {
                // Iteration counting matches the delegate overload, so results can be compared.
                return new NewtonOutcome(x, true, i, error);
            }

            double dfx = f.DerivativeAt(x);
            if (Math.Abs(dfx) < MachineEpsilon * 1e3)  // Avoid division by near-zero (~2.2e-13, 1000x machine epsilon)
            {
                throw new SolverException($"Newton-Raphson: derivative too small at x={x}. Cannot continue iteration.");
            }

            x -= fx / dfx;
        }

        return new NewtonOutcome(x, false, maxIterations, Math.Abs(f.At(x)));
    }

    /// <summary>
    /// Allocation-free bounded Newton-Raphson iteration over a struct function supplying its own derivative.
    /// </summary>
    internal static NewtonOutcome FindRootNewton<TFunction>(in TFunction f, double initialGuess, double lowerBound, double upperBound, double tolerance, int maxIterations)
        where TFunction : struct, INewtonFunction
    {
        double x = Math.Clamp(initialGuess, lowerBound, upperBound);

        for (int i = 0; i < maxIterations; i++)
        {
            double fx = f.At(x);
            double error = Math.Abs(fx);

            if (error < tolerance)
            {
                return new NewtonOutcome(x, true, i, error);
            }

            double dfx = f.DerivativeAt(x);
            if (Math.Abs(dfx) < MachineEpsilon * 1e3)  // Avoid division by near-zero (~2.2e-13, 1000x machine epsilon)
            {
                // Derivative too small — nudge the iterate by 1% of the interval
                x = Math.Clamp(x + (0.01 * (upperBound - lowerBound)), lowerBound, upperBound);
                continue;
            }

            double xNew = Math.Clamp(x - (fx / dfx), lowerBound, upperBound);

            if (Math.Abs(xNew - x) < tolerance)
            {
                // FinalError costs one extra evaluation of f at the accepted iterate.
                return new NewtonOutcome(xNew, true, i + 1, Math.Abs(f.At(xNew)));
            }

            x = xNew;
        }

        return new NewtonOutcome(x, false, maxIterations, Math.Abs(f.At(x)));
    }

    #endregion

    #region Secant Solver

    /// <summary>
    /// Finds a root of <paramref name="f"/> using the secant method,
    /// given two distinct initial guesses.
    /// </summary>
    public static SolverResult FindRootSecant(
        Func<double, double> f,
        double x0,
        double x1,
        SolverOptions? options = null)
    {
        options ??= SolverOptions.Default;
        double prev = x0;
        double curr = x1;
        double fPrev = f(prev);
        double fCurr = f(curr);
        // History starts with both guesses, so its length is the number of steps plus two.
        var history = options.TrackHistory ? new List<double> { x0, x1 } : null;

        for (int i = 0; i < options.MaxIterations; i++)
        {
            // The residual of curr is checked before stepping, so Iterations counts the secant
            // steps taken.
            double error = Math.Abs(fCurr);

            if (error < options.Tolerance)
            {
                return new SolverResult
                {
                    Value = curr,
                    Converged = true,
                    Iterations = i,
                    FinalError = error,
                    Method = "Secant",
                    History = history
                };
            }

            double denominator = fCurr - fPrev;
            if (Math.Abs(denominator) < MachineEpsilon * 1e3)  // Avoid division by near-zero (~2.2e-13, 1000x machine epsilon)
            {
                // This is also reached when x0 equals x1, or when the two guesses give equal
                // function values.
                throw new SolverException($"Secant method: function values too close (f({prev})={fPrev}, f({curr})={fCurr}). Cannot continue.");
            }

            // Rearranged to curr - fCurr * (curr - prev) / (fCurr - fPrev). The order of
            // evaluation is the usual one for this update.
            double xNew = curr - fCurr * (curr - prev) / denominator;
            history?.Add(xNew);
            options.OnIteration?.Invoke(i + 1, xNew, error);
            // The pair is shifted so that only one new f evaluation is needed per step.
            prev = curr;
            fPrev = fCurr;
            curr = xNew;
            fCurr = f(xNew);
        }

        return new SolverResult
        {
            Value = curr,
            Converged = false,
            Iterations = options.MaxIterations,
            FinalError = Math.Abs(fCurr),
            Method = "Secant",
            History = history
        };
    }

    #endregion

    #region General Root Finding

    /// <summary>
    /// Finds a root of <paramref name="f"/> within <c>[<paramref name="lowerBound"/>, <paramref name="upperBound"/>]</c>
    /// using Brent's bracketing method.
    /// </summary>
    public static SolverResult FindRoot(
        Func<double, double> f,
        double lowerBound,
        double upperBound,
        SolverOptions? options = null) =>
        Brent<DelegateRootFunction>(new DelegateRootFunction(f), lowerBound, upperBound, tolerance: options?.Tolerance ?? SolverOptions.Default.Tolerance, maxIterations: options?.MaxIterations ?? SolverOptions.Default.MaxIterations, trackHistory: options?.TrackHistory ?? SolverOptions.Default.TrackHistory, onIteration: options?.OnIteration) switch {
            {
                Value: var value, Converged: var converged, Iterations: var iterations, FinalError: var finalError, History: var history
            } => new() {
                Value = value, Converged = converged, Iterations = iterations, FinalError = finalError, Method = "Brent", History = history
            }
        };

    /// <summary>
    /// Brent's method keeps three points: b is the current best estimate, c is the endpoint whose f
    /// has the opposite sign to f(b) so [b, c] always brackets the root, and a is the previous b.
    /// Only tolerance, iteration limit, history and callback are taken, so Relaxation has no effect
    /// here.
    /// </summary>
    internal static BrentOutcome Brent<TFunction>(
        in TFunction f,
        double lowerBound,
        double upperBound,
        double tolerance,
        int maxIterations,
        bool trackHistory = false,
        Action<int, double, double>? onIteration = null) where TFunction : struct, IRootFunction
    {
        double a = lowerBound, b = upperBound;
        double fA = f.At(a), fB = f.At(b);

        // Single-shot exit: a root sitting on a bracket endpoint is returned
        // immediately without entering the interval-shrinking loop.
        if (Math.Abs(fA) < tolerance)
        {
            return new(Value: a, Converged: true, Iterations: 0, FinalError: Math.Abs(fA),
                       History: trackHistory ? new(1) { a } : null);
        }

        if (Math.Abs(fB) < tolerance)
        {
            return new(Value: b, Converged: true, Iterations: 0, FinalError: Math.Abs(fB),
                       History: trackHistory ? new(1) { b } : null);
        }

        // A zero at an endpoint has already returned, so a non-positive product here means the
        // signs differ.
        if (fA * fB > 0.0)
        {
            throw new SolverException(message: $"Brent's method requires f(a) and f(b) to have opposite signs. " + $"f({lowerBound})={fA}, f({upperBound})={fB}");
        }

        // c starts at a, so [b, c] is the initial bracket. The history starts with b, not a.
        double c = a;
        double fC = fA;
        double d = b - a;
        double e = d;
        var history = trackHistory ? new List<double> { b } : null;

        for (int iter = 0; iter < maxIterations; iter++)
        {
            if (Math.Abs(fC) < Math.Abs(fB))
            {
                // Swaps b and c using a as the temporary, so b becomes the point with the smaller
                // |f| and a ends up equal to the new c.
                a = b; b = c; c = a;
                fA = fB; fB = fC; fC = fA;
            }

            // Tolerance combines a relative part and an absolute part. For example, with b = 1 and
            // tolerance 1e-8, tol1 = 2 * 2.22e-16 + 5e-9, which is about 5.0000000004e-9.
            double tol1 = (2.0 * MachineEpsilon * Math.Abs(b)) + (tolerance * 0.5);
            double xm = (c - b) * 0.5;

            if (Math.Abs(fB) < tolerance || Math.Abs(xm) <= tol1)
            {
                return new(Value: b, Converged: true, Iterations: iter, FinalError: Math.Abs(fB), History: history);
            }

            double p, q;
            bool useBisect = true;

            // Interpolation is tried only if the step before last was not negligible and the last
            // step actually reduced |f|.
            if (Math.Abs(e) >= tol1 && Math.Abs(fA) > Math.Abs(fB))
            {
                // When a equals c there are only two distinct points, so inverse quadratic
                // interpolation falls back to a secant step.
                if (Math.Abs(a - c) < MachineEpsilon)
                {
                    // Linear interpolation (secant)
                    double s = fB / fA;
                    p = 2.0 * xm * s;
                    q = 1.0 - s;
                }
                else
                {
                    // Inverse quadratic interpolation
                    q = fA / fC;
                    double r = fB / fC;
                    double s = fB / fA;
                    p = s * ((2.0 * xm * q * (q - r)) - ((b - a) * (r - 1.0)));
                    q = (q - 1.0) * (r - 1.0) * (s - 1.0);
                }

                // Normalizes the signs so that p is non-negative and q carries the sign. The step
                // then becomes d = p / q.
                if (p > 0.0) q = -q;
                else p = -p;

                // The interpolated step is accepted only if it stays within three quarters of the
                // way from b to c and is less than half the step taken before last (e). Otherwise
                // bisection runs, which keeps the bracket shrinking.
                if (2.0 * p < (3.0 * xm * q) - Math.Abs(tol1 * q) && 2.0 * p < Math.Abs(e * q))
                {
                    e = d;
                    d = p / q;
                    useBisect = false;
                }
            }

            if (useBisect)
            {
                d = xm;
                e = xm;
            }

            a = b;
            fA = fB;

            // Steps smaller than tol1 are widened to tol1 in the direction of c, so b always moves
            // and is never evaluated twice at the same point.
            if (Math.Abs(d) > tol1)
            {
                b += d;
            }
            else
            {
                b += xm > 0.0 ? tol1 : -tol1;
            }

            fB = f.At(b);
            history?.Add(b);
            onIteration?.Invoke(iter + 1, b, Math.Abs(fB));
            // If the new b has the same sign as c, the bracket is rebuilt from a (the previous b),
            // which had the opposite sign. d and e are reset so the next step starts from the full
            // interval width.
            if ((fB > 0.0 && fC > 0.0) || (fB < 0.0 && fC < 0.0))
            {
                c = a;
                fC = fA;
                d = e = b - a;
            }
        }

        return new(Value: b, Converged: false, Iterations: maxIterations, FinalError: Math.Abs(fB), History: history);
    }

    /// <summary>Outcome of <see cref="Brent{TFunction}"/>. <c>ToResult()</c> projects it into the
    /// public <see cref="SolverResult"/>; <c>ValueOrThrow()</c> behaves as on that result.</summary>
    internal readonly record struct BrentOutcome(double Value, bool Converged, int Iterations, double FinalError, List<double>? History)
    {
        public SolverResult ToResult() => new()
        {
            Value = this.Value, Converged = this.Converged, Iterations = this.Iterations, FinalError = this.FinalError, Method = "Brent", History = this.History
        };

        /// <summary>
        /// A converged outcome returns without allocating. Otherwise a SolverResult is built so the
        /// exception carries it.
        /// </summary>
        public double ValueOrThrow() => this.Converged ? this.Value : this.ToResult().ValueOrThrow();
    }

    /// <summary>Adapter wrapping the public overload's <c>Func&lt;double, double&gt; f</c>
    /// into the root function interface.</summary>
    private readonly struct DelegateRootFunction(Func<double, double> f) : IRootFunction
    {
        /// <summary>
        /// Lets the delegate overload share the struct-generic Brent implementation.
        /// </summary>
        public double At(double x) => f(x);
    }

    #endregion
}
