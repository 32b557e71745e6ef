using Mimebex.Excel.Core;
using Mimebex.Excel.Lambdas.Core.Canonical;

namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// Adapts Excel lambda content to a product-neutral <see cref="SnippetResolver"/> subject.
/// </summary>
public static class LambdaSnippetExtensions
{
    /// <summary>Builds a content-sourced snippet subject from a resolved lambda detail view, or null when it has no entries.</summary>
    public static SnippetSubject? ToSnippetSubject(this LambdaDetail lambda)
    {
        // A null detail, null entries and an empty list all give null.
        if (lambda?.Entries is not { Count: > 0 })
        {
            return null;
        }

        // Only the first entry is used here.
        NamedRange? entry = lambda.Entries[0];
        // Examples whose expected text does not parse are dropped. The ones that remain are
        // reformatted with "R".
        return new SnippetSubject
        {
            Name = entry.Name,
            Description = Describe(entry, lambda),
            Parameters = lambda.Parameters.Select(p => new SnippetParameter(p.Name, p.Description, p.Unit)).ToList(),
            Examples = lambda.Examples
                .Select(e => (e.Invocation, Expected: ExcelLambdaTestCase.ParseExpected(e.Expected)))
                .Where(e => e.Expected is not null)
                .Select(e => new SnippetExample(e.Invocation, ExcelLambdaTestCase.Format(e.Expected, "R")))
                .ToList()
        };
    }

    /// <summary>
    /// Resolves the effective snippet for the lambda with the given resolver, or the default one.
    /// </summary>
    public static string EffectiveSnippet(this LambdaDetail lambda, SnippetResolver? resolver = null)
        => (resolver ?? SnippetResolver.Default).Resolve(lambda.ToSnippetSubject());

    /// <summary>
    /// When there are several entries, the first entry's own comment wins. Otherwise the order is
    /// detail description, then listing title, then entry comment, then empty.
    /// </summary>
    private static string Describe(NamedRange? entry, LambdaDetail lambda)
    {
        if (lambda.Entries.Count > 1 && !string.IsNullOrWhiteSpace(entry!.Comment))
        {
            return entry.Comment!;
        }

        return !string.IsNullOrWhiteSpace(lambda.Description)
            ? lambda.Description!
            : !string.IsNullOrWhiteSpace(lambda.Listing.Title)
                ? lambda.Listing.Title
                : entry?.Comment ?? string.Empty;
    }
}
