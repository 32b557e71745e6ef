using Mimebex.UnitsOfMeasure.Models.Parsers;
using Mimebex.UnitsOfMeasure.Models.Transformations;
using Mimebex.UnitsOfMeasure.Services;
namespace Mimebex.UnitsOfMeasure.Models.Units;

/// <summary>
/// Represents a unit composed of an expression that references other units.
/// </summary>
public sealed class CompositeUnit : Unit
{
    /// <summary>
    /// Null means either not resolved yet or the last resolution failed. A failed expression is
    /// therefore parsed again on every access.
    /// </summary>
    private Unit? _target;

    /// <summary>
    /// Gets the target unit that this composite unit represents.
    /// </summary>
    public Unit? Target
    {
        get
        {
            if (_target is null)
            {
                // The first access may trigger building and loading the catalogue.
                var catalog = UnitConverterFactory.GetCatalogueParser();

                // The resolved unit takes this composite's abbreviation and name.
                _target = catalog.TryParseUnit(Expression, Abbreviation, Name);
            }

            return _target;
        }
    }

    /// <summary>
    /// Gets the expression that defines this composite unit.
    /// </summary>
    public string Expression { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CompositeUnit"/> class.
    /// </summary>
    /// <param name="unitAbbreviation">The unit abbreviation.</param>
    /// <param name="unitName">The unit name.</param>
    /// <param name="expression">The expression that defines this unit.</param>
    public CompositeUnit(string unitAbbreviation, string unitName, string expression)
        : base(unitAbbreviation, unitName)
    {
        Expression = expression ?? throw new ArgumentNullException(nameof(expression));
    }

    /// <inheritdoc />
    protected override bool GetIsCoherent()
    {
        // An unresolvable expression counts as not coherent. Unit caches this answer in a Lazy, so
        // it sticks even if Target resolves later.
        if (Target is null)
        {
            return false;
        }

        return Target.IsCoherent;
    }

    /// <inheritdoc />
    protected override QuantityTransformation? GetTransformationToCoherent()
    {
        // Null when the expression cannot be parsed. The result is cached by Unit.
        return Target?.TransformationToCoherent;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        return Abbreviation.GetHashCode();
    }

    /// <inheritdoc />
    public override bool IsSame(Unit? other)
    {
        // An unresolved composite is never the same as any unit, not even itself.
        if (Target is null)
        {
            return false;
        }

        return Target.IsSame(other);
    }
}
