namespace Mimebex.Excel.Core;

/// <summary>A cell that matched a search predicate.</summary>
public record SearchMatch
{
    /// <summary>
    /// Unset fields default to empty strings rather than null.
    /// </summary>
    public string Sheet { get; init; } = "";
    public string Address { get; init; } = "";
    public string Value { get; init; } = "";
    public string Formula { get; init; } = "";
}
