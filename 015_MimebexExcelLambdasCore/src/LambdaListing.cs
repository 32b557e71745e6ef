namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// The lightweight summary of a lambda document — enough to identify it and cross-reference it
/// without reading the full body.
/// </summary>
public sealed record LambdaListing
{
    /// <summary>Stable content id.</summary>
    public required string Id { get; init; }

    /// <summary>The document stem.</summary>
    public required string Slug { get; init; }

    /// <summary>The canonical LAMBDA name.</summary>
    public required string Title { get; init; }

    /// <summary>Cross-reference hub / category key; empty when unset.</summary>
    public string Hub { get; init; } = "";

    /// <summary>Flat tag list for filtering; empty when none.</summary>
    public IReadOnlyList<string> Tags { get; init; } = [];

    /// <summary>The document's open facets; empty when none.</summary>
    public IReadOnlyDictionary<string, string> Facets { get; init; } = new Dictionary<string, string>();

    /// <summary>Single-line purpose summary shown in list views; empty when unset.</summary>
    public string Summary { get; init; } = "";

    /// <summary>
    /// Every name that refers to this LAMBDA body — the canonical name first,
    /// then aliases; empty when none.
    /// </summary>
    public IReadOnlyList<string> Names { get; init; } = [];

    /// <summary>First name — the canonical LAMBDA name, as used in a call; falls back to <see cref="Title"/>.</summary>
    public string FormulaName => Names.Count > 0 ? Names[0] : Title;

    /// <summary>Upper-case <see cref="Hub"/> category, or "Uncategorized" when <see cref="Hub"/> is empty.</summary>
    public string Category =>
        !string.IsNullOrWhiteSpace(Hub) ? Hub.ToUpperInvariant() : "Uncategorized";

    /// <summary>
    /// The <see cref="FormulaName"/> — the log-and-display label naming a lambda by its formula name.
    /// </summary>
    public override string ToString() => FormulaName;
}
