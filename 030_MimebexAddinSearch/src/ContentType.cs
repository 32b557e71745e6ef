namespace Mimebex.AddinSearch;

/// <summary>
/// Categories of searchable content. Used as a discriminator on a generic
/// <c>SearchResult</c> and as an enum-driven filter (instead of stringly-typed
/// category names).
/// </summary>
public enum ContentType
{
    /// <summary>
    /// Member order sets the underlying values, so inserting a member renumbers the ones after it.
    /// </summary>
    Function,
    Blueprint,
    Skill,
    TheoryDoc,
    HelpDoc,
    Lambda,
    Template,
    Workbook
}
