namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// Severity of a <see cref="BlueprintValidationIssue"/>.
/// </summary>
public enum BlueprintValidationSeverity
{
    /// <summary>The blueprint is structurally invalid and cannot be used as-is.</summary>
    Error,

    /// <summary>The blueprint can be used but does not meet authoring best practice.</summary>
    Warning,
}
