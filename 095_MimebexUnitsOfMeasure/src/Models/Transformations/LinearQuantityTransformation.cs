using System.Globalization;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.UnitsOfMeasure.Models.Transformations;

public class LinearQuantityTransformation : QuantityTransformation
{
    /// <summary>
    /// The factor part y = f(x) = Factor * x + Offset, of the quantity transformation
    /// </summary>
    public double Factor { get; }

    /// <summary>
    /// The offset part y = f(x) = Factor * x + Offset, of the quantity transformation
    /// </summary>
    public double Offset { get; }

    public LinearQuantityTransformation(Unit sourceUnit, Unit targetUnit, double factor, double offset)
        : base(sourceUnit, targetUnit)
    {
        Factor = factor;
        Offset = offset;
    }

    public override double Transform(double value)
    {
        return Factor * value + Offset;
    }

    public override QuantityTransformation? Chain(QuantityTransformation transformation)
    {
        // Only an exact LinearQuantityTransformation whose source is this target can be merged.
        // Subclasses and mismatched units return null.
        if (TargetUnit == transformation.SourceUnit && transformation.GetType() == typeof(LinearQuantityTransformation))
        {
            var other = (LinearQuantityTransformation)transformation;
            // Applying this and then other gives other.Factor * (Factor * x + Offset) +
            // other.Offset. For example, 2x + 1 followed by 3x + 4 becomes 6x + 7.
            return new LinearQuantityTransformation(SourceUnit, other.TargetUnit, Factor * other.Factor,
                other.Offset + other.Factor * Offset);
        }
        
        return null;
    }

    public override QuantityTransformation Reverse()
    {
        // Solving y = Factor * x + Offset for x gives y / Factor - Offset / Factor. For example,
        // 2x + 1 reverses to 0.5y - 0.5.
        return new LinearQuantityTransformation(TargetUnit, SourceUnit, 1 / Factor, -Offset / Factor);
    }
    
    public override bool Equals(QuantityTransformation? other)
    {
        if (other is not LinearQuantityTransformation @lin)
            return false;

        // Factor and Offset are compared with exact double equality, so values that differ only by
        // rounding are not equal. The target is compared but not the source: Unit.Equals compares
        // two units by their transformations to coherent, whose sources are those very units, so
        // comparing sources would recurse without end.
        return Factor == @lin.Factor && Offset == @lin.Offset && TargetUnit.Equals(@lin.TargetUnit);
    }

    public override int GetHashCode()
    {
        return TargetUnit.GetHashCode() ^ Factor.GetHashCode() ^ Offset.GetHashCode();
    }

    public override string ToString()
    {
        var factorString = "";
        if (Factor != 1d)
        {
            factorString = " * " + Factor.ToString(CultureInfo.InvariantCulture);
        }

        var offsetString = "";
        if (Offset != 0d)
        {
            offsetString = " + " + Offset.ToString(CultureInfo.InvariantCulture);
        }
        
        return $"{TargetUnit}{factorString}{offsetString} => {SourceUnit}";
    }
}
