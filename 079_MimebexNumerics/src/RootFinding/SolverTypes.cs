using System.Runtime.CompilerServices;

namespace Mimebex.Numerics.RootFinding;

/// <summary>
/// Exception thrown when an iterative solver fails to converge,
/// encounters invalid inputs, or hits a derivative-too-small condition.
/// Carries the partial <see cref="SolverResult"/> on the <see cref="Result"/>
/// property when one is available.
/// </summary>
public class SolverException : ConvergenceException
{
    /// <summary>The partial solver result when one is available, or
    /// <c>null</c> on paths with no valid iterate (bad input, derivative too small).</summary>
    public SolverResult? Result { get; }

    /// <summary>Initializes a new instance with no partial result.</summary>
    public SolverException(string message) : base(message) { }

    /// <summary>Initializes a new instance carrying the partial <see cref="SolverResult"/>.</summary>
    public SolverException(string message, SolverResult result) : base(message) =>
        this.Result = result;

    /// <summary>Initializes a new instance with an inner exception and no partial result.</summary>
    public SolverException(string message, Exception innerException)
        : base(message, innerException) { }
}

/// <summary>
/// Configuration for solver convergence and iteration limits.
/// </summary>
/// <remarks>
/// Supply an instance via the <c>options</c> parameter of the solver entry points
/// (e.g. <see cref="Solver.FixedPoint(Func{double, double}, double, SolverOptions?)"/>,
/// <see cref="Solver.FindRootNewton(Func{double, double}, Func{double, double}, double, SolverOptions?)"/>).
/// Defaults are provided by <see cref="Default"/>.
/// </remarks>
public sealed class SolverOptions
{
    /// <summary>
    /// Convergence tolerance for the stop criterion. Default is <c>1e-8</c>.
    /// </summary>
    public double Tolerance { get; init; } = 1e-8;

    /// <summary>Maximum number of iterations before the method stops.</summary>
    public int MaxIterations { get; init; } = 100;

    /// <summary>
    /// Relaxation factor applied by <see cref="Solver.FixedPoint(Func{double, double}, double, SolverOptions?)"/>:
    /// <c>1.0</c> is undamped
    /// (the library default, <see cref="SolverOptions.Default"/>); values below
    /// <c>1.0</c> damp oscillatory iterations, while values above <c>1.0</c> apply
    /// over-relaxation. The corrected iterate becomes
    /// <c>α·g(x) + (1 − α)·x</c> where <c>α = Relaxation</c>; convergence is
    /// tested against the increment of the corrected iterate.
    /// </summary>
    public double Relaxation { get; init; } = 1.0;

    /// <summary>
    /// When <see langword="true"/>, the returned <see cref="SolverResult.History"/>
    /// contains every intermediate iterate (initial guess first). When
    /// <see langword="false"/> (default) no history is recorded and
    /// <see cref="SolverResult.History"/> is <see langword="null"/>.
    /// </summary>
    public bool TrackHistory { get; init; } = false;

    /// <summary>
    /// Optional per-iteration progress callback invoked after each correction step
    /// with the iteration number, the corrected iterate and the current error. Useful for pushing
    /// progress to a UI or recording a trajectory without enabling history logging.
    /// </summary>
    public Action<int, double, double>? OnIteration { get; init; } = null;

    /// <summary>Default options: tolerance 1e-8, max 100 iterations, history off, no callback.</summary>
    public static SolverOptions Default => new();

    /// <summary>
    /// High-precision settings: tolerance 1e-12, max 200 iterations, history off.
    /// </summary>
    public static SolverOptions HighPrecision => new() { Tolerance = 1e-12, MaxIterations = 200 };

    /// <summary>Fast preview settings: tolerance 1e-6, max 50 iterations.</summary>
    public static SolverOptions Fast => new() { Tolerance = 1e-6, MaxIterations = 50 };
}

/// <summary>
/// Result of a solver invocation, including convergence details and optional
/// per-iteration trajectory capture.
/// </summary>
public sealed class SolverResult
{
    /// <summary>
    /// The solution value (zero/fixed point), or the last iterate when <see cref="Converged"/>
    /// is <c>false</c>.
    /// </summary>
    public required double Value { get; init; }

    /// <summary><c>true</c> if the stop criterion was met within <see cref="SolverOptions.Tolerance"/>.</summary>
    public required bool Converged { get; init; }

    /// <summary>Number of iterations actually performed (≤ <see cref="SolverOptions.MaxIterations"/>).</summary>
    public required int Iterations { get; init; }

    /// <summary>Residual error at the reported <see cref="Value"/> (increment for iterative methods, or <c>|f(root)|</c>).</summary>
    public required double FinalError { get; init; }

    /// <summary>Human-readable method tag (e.g. "Brent", "Newton-Raphson", "Secant", "Fixed-Point").</summary>
    public required string Method { get; init; }

    /// <summary>
    /// Iterate-by-iterate trajectory, or <see langword="null"/> when
    /// <see cref="SolverOptions.TrackHistory"/> was <c>false</c>. Ordered oldest first, so the
    /// first element is the initial guess / starting bracket endpoint.
    /// </summary>
    public IReadOnlyList<double>? History { get; init; }

    /// <summary>
    /// If <see cref="Converged"/> is <c>false</c> it throws a <see cref="SolverException"/>
    /// attaching this result, otherwise returns <see cref="Value"/>.
    /// </summary>
    public double ValueOrThrow() => !Converged
        ? throw new SolverException($"{Method} did not converge after {Iterations} iterations. Final error: {FinalError:E6}", this)
        : Value;

    /// <summary>
    /// Implicit conversion to <see cref="double"/> enabling direct assignment to a
    /// <see cref="double"/> (e.g. <c>double s = Solver.FindRootNewton(...);</c>).
    /// </summary>
    /// <remarks>
    /// Conversion mirrors <see cref="ValueOrThrow"/> exactly — a
    /// <see cref="SolverResult"/> whose <see cref="Converged"/> is <c>false</c>
    /// throws <see cref="SolverException"/> with the partial <see cref="SolverResult"/> attached
    /// on <see cref="SolverException.Result"/>; a converged result returns
    /// <see cref="Value"/>.
    /// </remarks>
    /// <param name="result">The solver result to convert.</param>
    /// <returns>The solution value, if <see cref="Converged"/> is <c>true</c>.</returns>
    /// <exception cref="SolverException">Thrown when <see cref="Converged"/> is <c>false</c>; carries the partial <see cref="SolverResult"/> on <see cref="SolverException.Result"/>.</exception>
    public static implicit operator double(SolverResult result) => result.ValueOrThrow();

    /// <summary>
    /// Human-readable summary of the solver outcome for logging and
    /// test diagnostics.
    /// </summary>
    /// <returns>A formatted string describing convergence status, iteration count, and final error.</returns>
    public override string ToString() => !Converged
        ? $"{Method}: {Value:G10} (NOT CONVERGED after {Iterations} iterations, error={FinalError:E2})"
        : $"{Method}: {Value:G10} (converged in {Iterations} iterations, error={FinalError:E2})";
}

/// <summary>Internal result of <c>Solver.FixedPoint&lt;TFunction&gt;</c>; mirrors <see cref="SolverResult"/>’s
/// shape but is internal and allocation-free. Convergence flag equals the predicate
/// <c>absoluteIncrement &lt; tolerance</c>.</summary>
internal readonly record struct FixedPointOutcome(double Value, bool Converged, int Iterations, double FinalError);

/// <summary>Internal Newton result shared by the unbounded and bounded variants.</summary>
internal readonly record struct NewtonOutcome(double Value, bool Converged, int Iterations, double FinalError);
