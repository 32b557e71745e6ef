namespace Mimebex.Search.Models;

/// <summary>
/// Defines how a property value is treated during indexing.
/// </summary>
public enum FieldType
{
    /// <summary>
    /// Text fields are tokenized and analyzed using the specified analyzer.
    /// Use for names, descriptions, titles, or any content where
    /// partial/fuzzy matching matters.
    /// </summary>
    Text,

    /// <summary>
    /// Keyword fields are indexed as-is, without analysis or tokenization.
    /// Use for email, tag, status, or any exact-match or filter value.
    /// </summary>
    Keyword,

    /// <summary>
    /// Multi-value fields hold multiple values per document (e.g., tags, skills, roles).
    /// Each value is indexed as a separate field instance in Lucene.
    /// </summary>
    MultiValue
}
