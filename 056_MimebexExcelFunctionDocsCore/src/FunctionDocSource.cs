namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Origin of a function doc.
/// </summary>
public enum FunctionDocSource
{
    /// <summary>
    /// Values follow declaration order, so reordering members changes their numbers.
    /// </summary>
    Markdown,
    UdfFallback
}
