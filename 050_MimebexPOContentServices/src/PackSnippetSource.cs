using Mimebex.Excel.Core;
using Mimebex.PO.Snippets;

namespace Mimebex.PO.Content.Services;

/// <summary>
/// The content-pack side of function snippets: an <see cref="ISnippetSource"/> (the shape the add-in calls) backed by the
/// <see cref="ISnippetRepository"/> — queried per call, so the repository behind it can change without refreshing
/// anything here.
/// </summary>
public sealed class PackSnippetSource : ISnippetSource
{
    private readonly ISnippetRepository _repository;

    public PackSnippetSource(ISnippetRepository repository)
    {
        ArgumentNullException.ThrowIfNull(repository);
        _repository = repository;
    }

    public string? Create(SnippetSubject subject)
    {
        // A null subject or a blank name yields null. So does a function with no snippet, or one
        // whose cells write to blank text.
        if (string.IsNullOrWhiteSpace(subject?.Name)) return null;

        var document = _repository.GetSnippetByFunction(subject.Name);
        if (document is null) return null;

        var text = SnippetCellsWriter.Write(document.Cells);
        // Whitespace-only output counts as no snippet.
        return string.IsNullOrWhiteSpace(text) ? null : text;
    }
}
