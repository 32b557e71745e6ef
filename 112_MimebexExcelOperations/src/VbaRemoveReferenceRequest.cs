namespace Mimebex.Excel.Operations;

/// <summary>
/// Request for vba remove reference operation.
/// </summary>
public record VbaRemoveReferenceRequest
{
    /// <summary>
    /// Gets the Name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the Workbook.
    /// </summary>
    public string? Workbook { get; init; }
}
