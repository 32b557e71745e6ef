namespace Mimebex.Excel.Core;

/// <summary>
/// Fallback snippet source: any named subject gets a scaffold that carries the invocation formula
/// and leaves the value column blank.
/// </summary>
public sealed class ScaffoldSnippetSource : ISnippetSource
{
    public string? Create(SnippetSubject subject)
    {
        // Unnamed subjects are declined, so a scaffold is never emitted without a function to
        // invoke.
        if (string.IsNullOrWhiteSpace(subject?.Name)) return null;

        return SnippetGridWriter.Write(subject, null);
    }
}
