/*
 * Wraps a function doc for the search index. Metadata passes straight through, while four derived
 * search strings (name tokens, category tokens, parameter text and tag text) are built on first
 * read and cached in nullable fields. Name and category are split on dots, dropping blank segments
 * and any "PO" segment regardless of case. Name segments also lose a leading "By" when an
 * uppercase letter follows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.Search.Abstractions;

namespace Mimebex.AddinSearch.Documents;

/// <summary>
/// Adapter that exposes a <see cref="FunctionDoc"/>'s catalog metadata as an
/// <see cref="ISearchDocument"/> for the shared search index. The full doc is
/// available via <see cref="FunctionDoc"/>.
/// </summary>
internal sealed class FunctionSearchDocument : ISearchDocument
{
    private readonly FunctionDoc _doc;
    /// <summary>
    /// Each cache stays null until its property is first read, and the ??= then stores the built
    /// string for later reads. An empty result is still non-null, so it is cached as well.
    /// </summary>
    private string? _nameTokens;
    private string? _categoryTokens;
    private string? _parameterText;
    private string? _tagText;

    public FunctionSearchDocument(FunctionDoc doc)
    {
        _doc = doc;
    }

    public string Id => _doc.Id;

    public string Name => _doc.Metadata.Name;

    public string Description => _doc.Description;

    public string Category => _doc.Metadata.Category;

    public IReadOnlyList<string> Tags => _doc.Metadata.Tags;

    public IReadOnlyDictionary<string, string> Facets => _doc.Metadata.Facets;

    public FunctionDoc FunctionDoc => _doc;

    public string NameTokens => _nameTokens ??= TokenizeName(_doc.Metadata.Name);

    public string CategoryTokens => _categoryTokens ??= TokenizeCategory(_doc.Metadata.Category);

    public string ParameterText => _parameterText ??= BuildParameterText();

    /// <summary>
    /// A null tag list yields an empty string. Hyphens become spaces, so ["net-present","cash"]
    /// gives "net present cash".
    /// </summary>
    public string TagText =>
        _tagText ??= string.Join(" ",
            (_doc.Metadata.Tags ?? Array.Empty<string>()).Select(t => t.Replace('-', ' ')));

    private static string TokenizeName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;

        // For example, "PO.Finance.ByRow" keeps the segments Finance and ByRow, which become
        // "Finance Row".
        var parts = name.Split('.')
            .Where(p => !string.IsNullOrWhiteSpace(p) && !p.Equals("PO", StringComparison.OrdinalIgnoreCase))
            .Select(StripByPrefix)
            .Where(p => !string.IsNullOrWhiteSpace(p));

        return string.Join(" ", parts);
    }

    /// <summary>
    /// The length check and the uppercase check leave "By" and "Byte" unchanged, while "ByRow"
    /// becomes "Row".
    /// </summary>
    private static string StripByPrefix(string part)
        => part.StartsWith("By", StringComparison.Ordinal) && part.Length > 2 && char.IsUpper(part[2])
            ? part.Substring(2)
            : part;

    private static string TokenizeCategory(string category)
    {
        if (string.IsNullOrWhiteSpace(category))
            return string.Empty;

        var parts = category.Split('.')
            .Where(p => !string.IsNullOrWhiteSpace(p) && !p.Equals("PO", StringComparison.OrdinalIgnoreCase));

        return string.Join(" ", parts);
    }

    private string BuildParameterText()
    {
        // Each parameter contributes its name and then its description. Blank strings are dropped
        // before joining, so no double spaces appear.
        var strings = _doc.Parameters.SelectMany(p => new[] { p.Name, p.Description });
        return string.Join(" ", strings.Where(s => !string.IsNullOrWhiteSpace(s)));
    }
}
