namespace Mimebex.Search.Abstractions;

/// <summary>
/// Marker interface for documents that can be indexed and searched
/// by <see cref="Mimebex.Search"/>.
/// </summary>
public interface ISearchDocument
{
    /// <summary>
    /// The unique identifier for this document (required for delete operations).
    /// </summary>
    string Id { get; }
}
