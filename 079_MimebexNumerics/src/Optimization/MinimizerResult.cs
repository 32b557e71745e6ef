using System.Collections.Generic;

namespace Mimebex.Numerics.Optimization;

/// <summary>
/// The outcome of a <see cref="Minimizer"/> run.
/// </summary>
public sealed class MinimizerResult
{
    /// <summary>The best point found, clamped to the bounds.</summary>
    public required IReadOnlyList<double> Point { get; init; }

    /// <summary>The objective value at <see cref="Point"/>.</summary>
    public required double Value { get; init; }

    /// <summary>
    /// Whether the score spread dropped below tolerance.
    /// </summary>
    /// <remarks>
    /// A run that stopped because its evaluation budget ran out reports
    /// <see langword="false"/>.
    /// </remarks>
    public required bool Converged { get; init; }

    /// <summary>Objective evaluations spent.</summary>
    public required int Evaluations { get; init; }

    /// <summary>The solver that produced this result.</summary>
    public required string Method { get; init; }

    /// <summary>
    /// Every vertex move that left its bounds, in the order tried.
    /// </summary>
    public required IReadOnlyList<BoundExcursion> Excursions { get; init; }

    /// <summary>
    /// Whether the search ever <i>proposed</i> a step outside the bounds.
    /// </summary>
    /// <remarks>
    /// The search need not have accepted such a point as its best. <see cref="Point"/> is
    /// clamped to the bounds either way, so read this, not whether <see cref="Point"/>
    /// ended inside the box.
    /// </remarks>
    public bool TriedToLeaveBounds => Excursions.Count > 0;

    /// <summary>
    /// Throws if the search did not converge.
    /// </summary>
    /// <returns>
    /// <see cref="Point"/>.
    /// </returns>
    /// <exception cref="MinimizerException">Thrown when the search stopped on its budget.</exception>
    public IReadOnlyList<double> PointOrThrow()
    {
        // Point and Value are already filled when this throws. Passing this lets a caller catch
        // the exception and still use them.
        if (!Converged)
            throw new MinimizerException(
                $"{Method} did not converge after {Evaluations} evaluations. Final value: {Value:E6}",
                this);
        return Point;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Excursions hold one entry per offending coordinate, so this count can exceed the number
        // of points proposed outside the box.
        var excursions = TriedToLeaveBounds
            ? $", {Excursions.Count} bound excursion(s)"
            : ", stayed in bounds";
        // Converged is false only when the search used up its evaluation budget.
        return Converged
            ? $"{Method}: value={Value:G10} (converged in {Evaluations} evaluations{excursions})"
            : $"{Method}: value={Value:G10} (NOT CONVERGED after {Evaluations} evaluations{excursions})";
    }
}
