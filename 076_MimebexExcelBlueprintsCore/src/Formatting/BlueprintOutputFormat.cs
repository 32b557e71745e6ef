namespace Mimebex.Excel.Blueprints.Core.Formatting;

/// <summary>
/// Output format options for Blueprint record formatting.
/// </summary>
public enum BlueprintOutputFormat
{
    /// <summary> Output as JSON </summary>
    Json,
    /// <summary> Output as Markdown </summary>
    Markdown,
    /// <summary> Output as plain text </summary>
    Text
}
