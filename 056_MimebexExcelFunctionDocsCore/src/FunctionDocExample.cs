namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Example of function usage.
/// </summary>
public sealed class FunctionDocExample
{
    /// <summary>
    /// Gets the example formula.
    /// </summary>
    public required string Formula { get; init; }

    /// <summary>
    /// Gets the expected result.
    /// </summary>
    public required string Result { get; init; }

    /// <summary>
    /// Gets an optional description of the example.
    /// </summary>
    public string? Description { get; init; }
}
