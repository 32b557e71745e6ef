namespace Mimebex.Excel.Core;

/// <summary>
/// Writes a snippet (markdown grid, see <see cref="SnippetGrid"/>) into the sheet at the active cell.
/// </summary>
public interface ISnippetInserter
{
    void InsertSnippet(string snippetMarkdown);
}
