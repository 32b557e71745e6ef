using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// One optional flash start point. Every value may be absent, so "no guess" never needs a
/// magic sentinel.
/// </summary>
public sealed record FlashGuess
{
    /// <summary>Temperature in kelvin, or null when not given.</summary>
    public double? Temperature { get; init; }

    /// <summary>Pressure in pascals, or null when not given.</summary>
    public double? Pressure { get; init; }

    /// <summary>Per-component K-values in component order, or null when not given.</summary>
    public IReadOnlyList<double>? K { get; init; }

    /// <summary>
    /// Marks the start point as a root target rather than a near-hint; see
    /// <see cref="RootTarget(double?, double?)"/>.
    /// </summary>
    public bool IsRootTarget { get; init; }

    /// <summary>
    /// A start point with only a temperature and/or pressure hint.
    /// </summary>
    /// <param name="temperature">The near-hint for the temperature in K.</param>
    /// <param name="pressure">The near-hint for the pressure in Pa.</param>
    public static FlashGuess Near(double? temperature = null, double? pressure = null) =>
        new() { Temperature = temperature, Pressure = pressure };

    /// <summary>
    /// A start point that names the root to be found, rather than only a point near it.
    /// </summary>
    /// <param name="temperature">The target root's temperature in K.</param>
    /// <param name="pressure">The target root's pressure in Pa.</param>
    public static FlashGuess RootTarget(double? temperature = null, double? pressure = null) =>
        new() { Temperature = temperature, Pressure = pressure, IsRootTarget = true };

    /// <summary>
    /// Warm start from an earlier result, the usual path along a sequence of steps.
    /// </summary>
    /// <param name="previous">Any flash result for a mixture of the same components.</param>
    /// <exception cref="ArgumentNullException"><paramref name="previous"/> is null.</exception>
    public static FlashGuess From(PhaseEquilibrium previous)
    {
        // Temperature and pressure are always copied from the earlier result; only K depends on
        // whether it was two-phase.
        ArgumentNullException.ThrowIfNull(previous);
        return new()
        {
            Temperature = previous.T,
            Pressure = previous.P,
            // Only a two-phase result's K-values are carried over.
            K = previous.IsTwoPhase ? previous.K : null
        };
    }

    /// <summary>
    /// Only values that are present are checked, so a guess with no temperature, pressure or K
    /// always passes.
    /// </summary>
    internal void Validate(int components)
    {
        if (Temperature is double t) EosBounds.Temperature.Validate(t, nameof(Temperature));
        if (Pressure is double p)    EosBounds.Pressure.Validate(p, nameof(Pressure));
        ValidateK(components);
    }

    internal void ValidateK(int components)
    {
        // A null K means no K-value guess and is never an error.
        if (K is null) return;
        // The count must match the flash's component count exactly. Extra values are not ignored
        // and missing ones are not padded.
        if (K.Count != components)
            throw new ArgumentException($"K has {K.Count} values for {components} components.", nameof(K));
        foreach (double value in K)
        {
            // The negated form also rejects NaN, because every comparison with NaN is false.
            // IsFinite rejects positive infinity. Zero and negative values fail the first test.
            if (!(value > 0) || !double.IsFinite(value))
                throw new ArgumentException("K-values must be positive and finite.", nameof(K));
        }
    }
}
