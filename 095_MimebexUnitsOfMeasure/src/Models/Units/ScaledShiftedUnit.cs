using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Transformations;

namespace Mimebex.UnitsOfMeasure.Models.Units;

/// <summary>
/// Represents a unit defined from another unit by value = Factor * x + Offset in the underlaying
/// unit, such as ft (0.3048 m) or degC (K, offset 273.15).
/// </summary>
public sealed class ScaledShiftedUnit : Unit, ICouldBeUnproportional
{
    public ScaledShiftedUnit(string abbreviation, string name, Unit underlayingUnit, double factor, double offset)
        : base(abbreviation, name)
    {
        UnderlayingUnit = underlayingUnit ?? throw new ArgumentNullException(nameof(underlayingUnit));
        Factor = factor;
        Offset = offset;
    }

    /// <summary>
    /// Gets the unit this one is defined from.
    /// </summary>
    public Unit UnderlayingUnit { get; }

    /// <summary>
    /// Gets the factor to the underlaying unit.
    /// </summary>
    public double Factor { get; }

    /// <summary>
    /// Gets the offset to the underlaying unit.
    /// </summary>
    public double Offset { get; }

    /// <summary>
    /// True when the unit or the unit it is defined from carries an offset, so zero does not map
    /// to zero.
    /// </summary>
    public bool IsUnproportional =>
        Offset != 0d || (UnderlayingUnit is ICouldBeUnproportional { IsUnproportional: true });

    /// <summary>
    /// The transformation to coherent with every offset dropped, as a difference of values
    /// converts.
    /// </summary>
    public QuantityTransformation? ProportionalTransformationToCoherent
    {
        get
        {
            var inner = UnderlayingUnit is ICouldBeUnproportional unproportional
                ? unproportional.ProportionalTransformationToCoherent
                : UnderlayingUnit.TransformationToCoherent;

            return inner is LinearQuantityTransformation linear
                ? new LinearQuantityTransformation(this, linear.TargetUnit, Factor * linear.Factor, 0d)
                : null;
        }
    }

    /// <inheritdoc />
    protected override bool GetIsCoherent()
    {
        // An alias (factor 1, no offset) of a coherent unit is coherent.
        return Factor == 1d && Offset == 0d && UnderlayingUnit.IsCoherent;
    }

    /// <inheritdoc />
    protected override QuantityTransformation? GetTransformationToCoherent()
    {
        var inner = UnderlayingUnit.TransformationToCoherent;
        if (inner is null)
            return null;

        return new LinearQuantityTransformation(this, UnderlayingUnit, Factor, Offset).Chain(inner);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        return Abbreviation.GetHashCode();
    }

    /// <inheritdoc />
    public override bool IsSame(Unit? other)
    {
        if (other is null)
            return false;

        if (other is ScaledShiftedUnit scaled && scaled.Abbreviation == Abbreviation)
            return true;

        // A coherent alias is the same as what it stands for.
        return IsCoherent && UnderlayingUnit.IsSame(other);
    }
}
