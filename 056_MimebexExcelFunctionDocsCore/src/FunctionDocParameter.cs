namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Represents a parameter of an Excel function.
/// </summary>
public sealed class FunctionDocParameter
{
    /// <summary>
    /// Gets the name of the parameter.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the description of the parameter.
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// Gets the units of the parameter (e.g., "day", "meter", "degree").
    /// </summary>
    /// <value>
    /// Semantic tag describing the unit of measurement. Examples: "USD", "kg", "day", "m".
    /// </value>
    public string? Units { get; init; }

    /// <summary>
    /// Gets the type of the parameter (e.g., "Date", "Integer", "String").
    /// </summary>
    public string? Type { get; init; }

    /// <summary>
    /// Gets a value indicating whether this parameter is optional.
    /// </summary>
    public bool IsOptional { get; init; }

    /// <summary>
    /// Gets the default value for the parameter if optional.
    /// </summary>
    public string? DefaultValue { get; init; }
}
