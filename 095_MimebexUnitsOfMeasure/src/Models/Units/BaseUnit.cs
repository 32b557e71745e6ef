using Mimebex.UnitsOfMeasure.Models.Transformations;
namespace Mimebex.UnitsOfMeasure.Models.Units;

/// <summary>
/// Represents a unit of physical quantity.
/// </summary>
/// <remarks>
/// This unit is in the any of the 7 potential dimensions in the International System (SI).
/// Base units themselves have neither a <see cref="BaseQuantity"/> nor a sub-category designation.
/// </remarks>
public sealed class BaseUnit : Unit
{
    /// <inheritdoc />
    public BaseUnit(string abbreviation, string name)
        : base(abbreviation, name)
    {
    }

    /// <inheritdoc />
    protected override bool GetIsCoherent()
    {
        // A base unit is its own coherent unit.
        return true;
    }

    /// <inheritdoc />
    protected override QuantityTransformation? GetTransformationToCoherent()
    {
        // Identity transformation from this unit to itself: factor 1, offset 0.
        return new LinearQuantityTransformation(this, this, 1.0, 0.0);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Hashes the abbreviation only, which matches IsSame comparing abbreviations.
        return Abbreviation.GetHashCode();
    }

    /// <inheritdoc />
    public override bool IsSame(Unit? other)
    {
        // Any other unit type, including a CompositeUnit that resolves to this base unit, and null
        // are never the same.
        if (other as BaseUnit == null)
        {
            return false;
        }

        // The name is ignored, so two instances with the same abbreviation are the same.
        return other.Abbreviation == Abbreviation;
    }

    /// <summary>
    /// Represents a dimensionless base unit.
    /// </summary>
    public static readonly BaseUnit Dimensionless = new("1", "Dimensionless") { IsRegistered = true };
}
