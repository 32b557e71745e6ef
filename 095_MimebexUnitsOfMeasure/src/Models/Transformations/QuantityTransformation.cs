/*
 * Abstract base for a conversion from a source unit to a target unit. Subclasses supply Transform
 * for values, Chain to compose with a following transformation or return null when they cannot,
 * and Reverse for the inverse direction. Equality and hashing here use both units. The sealed
 * object Equals forwards to the virtual typed overload, so subclasses override only that one.
 */
using System;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.UnitsOfMeasure.Models.Transformations;

public abstract class QuantityTransformation : IEquatable<QuantityTransformation>
{
    public Unit SourceUnit { get; }
    public Unit TargetUnit { get; }

    public QuantityTransformation(Unit sourceUnit, Unit targetUnit)
    {
        if (sourceUnit == null) 
            throw new ArgumentNullException(nameof(sourceUnit));
        if (targetUnit == null)
            throw new ArgumentNullException(nameof(targetUnit));
        
        SourceUnit = sourceUnit;
        TargetUnit = targetUnit;
    }

    public abstract double Transform(double value);

    public abstract QuantityTransformation? Chain(QuantityTransformation other);

    public abstract QuantityTransformation Reverse();

    public sealed override bool Equals(object? obj)
    {
        return obj is QuantityTransformation @q && Equals(@q);
    }

    public override int GetHashCode()
    {
        return SourceUnit.GetHashCode() ^ TargetUnit.GetHashCode();
    }

    public virtual bool Equals(QuantityTransformation? other)
    {
        return other != null && SourceUnit.Equals(other.SourceUnit) && TargetUnit.Equals(other.TargetUnit);
    }

    public override string ToString()
    {
        return SourceUnit.Abbreviation + " => " + TargetUnit.Abbreviation;
    }
}
