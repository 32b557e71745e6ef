namespace Mimebex.Excel.Operations;

/// <summary>
/// Normalized state of Excel's "Trust access to VBA project object model"
/// and "macro security" settings for a given workbook open.
/// </summary>
public sealed record VbaTrustFacts
{
    /// <summary>
    /// Whether code can read the VBA project via the Object Model.
    /// </summary>
    public required string ProjectAccess { get; init; }

    /// <summary>
    /// Current "Macro Settings" label, stored as a string.
    /// </summary>
    public required string MacroSetting { get; init; }

    /// <summary>
    /// The workbook opened for the run, described as a path or
    /// path-anchored descriptor.
    /// </summary>
    public required string Workbook { get; init; }

    /// <summary>Whether the workbook can hold macros.</summary>
    public string? CanHoldMacros { get; init; }

    /// <summary>Whether the workbook has a VBA project.</summary>
    public string? HasProject { get; init; }

    /// <summary>Whether the VBA project is locked.</summary>
    public string? ProjectLocked { get; init; }
}
