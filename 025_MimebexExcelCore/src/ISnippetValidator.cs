namespace Mimebex.Excel.Core;

/// <summary>
/// Checks, before a snippet is inserted at the active cell, whether the cells it would write are free.
/// </summary>
public interface ISnippetValidator
{
    Task<ValidationResult> ValidateAsync(string snippetMarkdown);
}
