namespace Mimebex.Excel.Core;

/// <summary>One cell a traced formula reads from or is read by: its sheet-qualified address, value and formula.</summary>
public sealed record CellInfo
{
    /// <summary>Sheet-qualified, e.g. <c>Data!B2</c>.</summary>
    public string Address { get; init; } = "";

    /// <summary>The cell's value as text.</summary>
    public string? Value { get; init; }

    /// <summary>Formula text, or null when the cell holds a literal.</summary>
    public string? Formula { get; init; }
}
