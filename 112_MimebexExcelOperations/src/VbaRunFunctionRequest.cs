namespace Mimebex.Excel.Operations;

/// <summary>
/// Request for vba run function operation.
/// </summary>
public record VbaRunFunctionRequest
{
    /// <summary>
    /// Gets the FunctionName.
    /// </summary>
    public required string FunctionName { get; init; }

    /// <summary>
    /// Gets the Args.
    /// </summary>
    public object[]? Args { get; init; }

    /// <summary>
    /// Gets the Workbook.
    /// </summary>
    public string? Workbook { get; init; }
}
