namespace Mimebex.UnitsOfMeasure.Models.Units;

/// <summary>
/// Represents a base quantity.
/// </summary>
/// <param name="baseUnitAbbreviation">The base unit abbreviation.</param>
/// <param name="name">The base quantity name.</param>
/// <param name="alias">The base quantity alias.</param>
public sealed class BaseQuantity(string baseUnitAbbreviation, string name, string alias)
{
    /// <summary>
    /// Gets the base unit abbreviation.
    /// </summary>
    public string BaseUnitAbbreviation { get; } = baseUnitAbbreviation ?? throw new ArgumentNullException(nameof(baseUnitAbbreviation));
    /// <summary>
    /// Gets the base quantity name.
    /// </summary>
    public string Name { get; } = name;
    /// <summary>
    /// Gets the base quantity abbreviation.
    /// </summary>
    public string Abbreviation { get; } = string.IsNullOrEmpty(alias) ? "Q(" + baseUnitAbbreviation + ")" : alias;
    /// <summary>
    /// Gets a value indicating whether the base quantity has an alias.
    /// </summary>
    public bool HasAlias { get; } = !string.IsNullOrEmpty(alias);

    /// <inheritdoc />
    public override string ToString()
    {
        // Returns the alias. When the alias is null or empty it returns "Q(" plus the base unit
        // abbreviation, so "m" gives "Q(m)" and HasAlias is false.
        return Abbreviation;
    }
}
