using Mimebex.Excel.Core;

namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Bridges <see cref="FunctionDoc"/> to the runtime <see cref="SnippetSubject"/> /
/// <see cref="SnippetResolver"/> flow. Keeps doc shape and snippet interface decoupled.
/// </summary>
public static class FunctionDocSnippetExtensions
{
    /// <summary>
    /// A null doc gives null. Null Parameters become an empty list.
    /// </summary>
    public static SnippetSubject? ToSnippetSubject(this FunctionDoc doc)
    {
        if (doc is null)
        {
            return null;
        }

        return new SnippetSubject
        {
            Name = doc.Id,
            Description = doc.Description,
            Parameters = (doc.Parameters ?? System.Array.Empty<FunctionDocParameter>())
                .Select(p => new SnippetParameter(p.Name, p.Description, p.Units))
                .ToList()
        };
    }

    /// <summary>
    /// Resolves runtime IntelliSense snippet for the doc via the supplied resolver (or default).
    /// </summary>
    public static string EffectiveSnippet(this FunctionDoc doc, SnippetResolver? resolver = null)
    {
        // A null resolver falls back to SnippetResolver.Default.
        return (resolver ?? SnippetResolver.Default).Resolve(doc.ToSnippetSubject());
    }
}
