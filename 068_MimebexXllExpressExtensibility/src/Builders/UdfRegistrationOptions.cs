namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Configuration options for UDF library registration.
/// </summary>
public class UdfRegistrationOptions
{
    /// <summary>
    /// Gets or sets the prefix for function names (e.g., "MIMEBEX.Goals.").
    /// Used to avoid name conflicts when multiple UDF libraries are registered.
    /// </summary>
    public string? FunctionPrefix { get; set; }

    /// <summary>
    /// Gets or sets the prefix for function categories (e.g., "MIMEBEX - ").
    /// If set, overrides Category property values.
    /// </summary>
    public string? CategoryPrefix { get; set; }

    /// <summary>
    /// Gets or sets the override category for all functions.
    /// If set, replaces Category for all functions.
    /// Takes precedence over CategoryPrefix if both are set.
    /// </summary>
    public string? OverrideCategory { get; set; }

    /// <summary>
    /// Gets or sets whether to hide all functions in the UI.
    /// Equivalent to marking all functions with [ExcelFunction(IsHidden = true)].
    /// Default is false.
    /// </summary>
    public bool HideAllFunctions { get; set; } = false;
}
