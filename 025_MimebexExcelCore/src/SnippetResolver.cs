using System;
using System.Collections.Generic;

namespace Mimebex.Excel.Core;

/// <summary>
/// Ordered fallback over snippet sources. In the default order the worked-example source fills in
/// demoed lambdas and the scaffold source guarantees every named lambda still gets a snippet.
/// </summary>
public sealed class SnippetResolver
{
    private readonly IReadOnlyList<ISnippetSource> _sources;

    public SnippetResolver(params ISnippetSource[] sources) : this((IReadOnlyList<ISnippetSource>)sources) { }

    public SnippetResolver(IReadOnlyList<ISnippetSource> sources)
    {
        _sources = sources ?? throw new ArgumentNullException(nameof(sources));
    }

    /// <summary>
    /// Returns the first source's markdown that claims the subject, or null when the subject is
    /// missing or no source claims it.
    /// </summary>
    public string? Resolve(SnippetSubject subject)
    {
        if (subject == null) return null;

        // Order matters: the first source returning non-null wins and later sources are never
        // asked.
        foreach (ISnippetSource source in _sources)
        {
            string? markdown = source.Create(subject);
            if (markdown != null) return markdown;
        }

        return null;
    }

    /// <summary>
    /// The worked example comes before the scaffold, so a scaffold appears only when no example
    /// resolves. The scaffold accepts any named subject, so it must stay last.
    /// </summary>
    public static IReadOnlyList<ISnippetSource> DefaultSources { get; } =
        [new WorkedExampleSnippetSource(), new ScaffoldSnippetSource()];

    /// <summary>
    /// A single shared resolver over the default sources.
    /// </summary>
    public static SnippetResolver Default { get; } = new(DefaultSources);
}
