using Mimebex.Search.Models;

namespace Mimebex.Search.Indexing;

/// <summary>
/// Maps a document property to a searchable index field.
/// </summary>
/// <typeparam name="TDocument">The document type.</typeparam>
public sealed class FieldMapping<TDocument>
    where TDocument : Abstractions.ISearchDocument
{
    /// <summary>
    /// The index field name.
    /// </summary>
    public required string FieldName { get; init; }

    /// <summary>
    /// The field type determining how the value is indexed and analyzed.
    /// </summary>
    public required FieldType FieldType { get; init; }

    /// <summary>
    /// Accessor function to extract the string value from the document for Text and Keyword fields.
    /// </summary>
    public Func<TDocument, string?>? ValueAccessor { get; init; }

    /// <summary>
    /// Accessor function to extract multiple string values from the document for MultiValue fields.
    /// </summary>
    public Func<TDocument, IEnumerable<string>?>? MultiValueAccessor { get; init; }

    /// <summary>
    /// Boost factor applied to matches on this field. Higher values increase relevance.
    /// </summary>
    public float Boost { get; init; } = 1.0f;

    /// <summary>
    /// Gets the string value from a document for single-value fields.
    /// </summary>
    public string? GetValue(TDocument document) => ValueAccessor?.Invoke(document);

    /// <summary>
    /// Gets the string values from a document for multi-value fields.
    /// </summary>
    public IEnumerable<string> GetValues(TDocument document) =>
        MultiValueAccessor?.Invoke(document)?.Where(v => v != null) ?? [];
}
