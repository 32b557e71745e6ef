namespace Mimebex.UnitsOfMeasure.Models.Units;

/// <summary>
/// Represents a unit part that composes a <see cref="DerivedUnit"/>.
/// </summary>
public sealed class UnitPart : IEquatable<UnitPart>
{
    /// <summary>
    /// Gets the unit component.
    /// </summary>
    public Unit Unit { get; }

    /// <summary>
    /// Gets the exponent.
    /// </summary>
    public int Exponent { get; }

    /// <summary>
    /// Allows the creation of UnitPart.
    /// </summary>
    /// <param name="unit">The unit component.</param>
    /// <param name="exponent">The exponent.</param>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="exponent"/> is zero.</exception>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="unit"/> is null.</exception>
    public UnitPart(Unit unit, int exponent)
    {
        // Exponent is checked before unit, so a null unit with exponent zero reports the exponent.
        if (exponent == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(exponent));
        }

        if (unit == null)
        {
            throw new ArgumentNullException(nameof(unit));
        }

        Unit = unit;
        Exponent = exponent;
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return obj is UnitPart unitPart && Equals(unitPart);
    }

    /// <inheritdoc />
    public bool Equals(UnitPart? other)
    {
        // Uses Unit.Equals, so parts whose units are equivalent and whose exponents match are
        // equal.
        return other != null && other.Exponent == Exponent && other.Unit.Equals(Unit);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Combines the unit hash with the exponent. For example, exponent 2 flips bit 1 of the
        // unit's hash.
        return Unit.GetHashCode() ^ Exponent;
    }
}
