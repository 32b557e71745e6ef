/*
 * Immutable record holding a workbook's id, title, description, category and tags.
 */
namespace Mimebex.AddinSearch;

public sealed record WorkbookRecord(string Id, string Title, string Description, string Category, IReadOnlyList<string> Tags);
