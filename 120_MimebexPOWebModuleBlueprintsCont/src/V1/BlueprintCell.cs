namespace Mimebex.PO.Web.Module.Blueprints.Contracts.V1;

/// <summary>
/// One cell of a blueprint's sheet. Value is the display value, or the formula when IsFormula is true.
/// </summary>
public sealed record BlueprintCell
{
    /// <summary>1-based row.</summary>
    public int Row { get; init; }

    /// <summary>1-based column.</summary>
    public int Column { get; init; }

    public required string Value { get; init; }
    /// <summary>
    /// Defaults to false, so a cell is a plain value unless flagged.
    /// </summary>
    public bool IsFormula { get; init; }
}
