using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Transformations;

namespace Mimebex.UnitsOfMeasure.Models.Units;

/// <summary>
/// Represents a unit that is a product of other units raised to integer exponents, such as
/// kg.m-3. The parts are kept reduced: derived parts are flattened and equal units merged.
/// </summary>
public sealed class DerivedUnit : Unit
{
    private readonly UnitPart[] _parts;

    private DerivedUnit(string abbreviation, string name, IEnumerable<UnitPart> parts)
        : base(abbreviation, name)
    {
        _parts = parts.ToArray();
    }

    /// <summary>
    /// Gets the parts of the unit.
    /// </summary>
    public IReadOnlyList<UnitPart> Parts => _parts;

    /// <summary>
    /// Creates the unit for the product of <paramref name="parts"/>. Parts that cancel give
    /// <see cref="BaseUnit.Dimensionless"/>, and a single part with exponent 1 gives that part's
    /// unit itself; otherwise a new derived unit with the given abbreviation and name.
    /// </summary>
    public static Unit GetUnitFromParts(string abbreviation, string name, params UnitPart[] parts)
    {
        if (parts == null)
            throw new ArgumentNullException(nameof(parts));

        var collection = new UnitPartCollection();
        foreach (var part in parts)
            collection.Add(part.Unit, part.Exponent);

        if (collection.Count == 0)
            return BaseUnit.Dimensionless;

        var first = collection.First();
        if (collection.Count == 1 && first.Exponent == 1)
            return first.Unit;

        return new DerivedUnit(abbreviation, name, collection);
    }

    /// <inheritdoc />
    protected override bool GetIsCoherent()
    {
        return _parts.All(p => p.Unit.IsCoherent);
    }

    /// <inheritdoc />
    protected override QuantityTransformation? GetTransformationToCoherent()
    {
        // A coherent unit maps onto itself. Otherwise the target is an unregistered derived unit
        // (GUID abbreviation) of the parts' coherent units, and the factor the product of the
        // parts' factors raised to their exponents. A shifted part (degC in J/(kg.degC)) counts by
        // its factor only: in a product it is a temperature difference.
        if (IsCoherent)
            return new LinearQuantityTransformation(this, this, 1.0, 0.0);

        var factor = 1.0;
        var targetParts = new List<UnitPart>();
        foreach (var part in _parts)
        {
            var transformation = part.Unit is ICouldBeUnproportional unproportional
                ? unproportional.ProportionalTransformationToCoherent
                : part.Unit.TransformationToCoherent;
            if (transformation is not LinearQuantityTransformation linear)
                return null;

            factor *= Math.Pow(linear.Factor, part.Exponent);
            targetParts.Add(new UnitPart(linear.TargetUnit, part.Exponent));
        }

        var id = Guid.NewGuid().ToString();
        return new LinearQuantityTransformation(this, GetUnitFromParts(id, id, targetParts.ToArray()), factor, 0.0);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Order-independent, so equal part sets hash the same whatever their order.
        return _parts.Aggregate(0, (hash, part) => hash ^ part.GetHashCode());
    }

    /// <inheritdoc />
    public override bool IsSame(Unit? other)
    {
        // The same parts in any order; abbreviation and name are ignored.
        return other is DerivedUnit derived
               && derived._parts.Length == _parts.Length
               && _parts.All(p => derived._parts.Contains(p));
    }
}
