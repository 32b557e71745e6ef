namespace Mimebex.Excel.Core;

/// <summary>
/// One source of snippet markdown for a function or lambda. Returns <c>null</c> when it does not
/// claim the subject, so <see cref="SnippetResolver"/> asks the next source.
/// </summary>
public interface ISnippetSource
{
    string? Create(SnippetSubject subject);
}
