/*
 * Turns code text and its language, which is empty for indented blocks, into a document Block.
 */
using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig;

public interface IFencedCodeRenderer
{
    Block Render(string code, string language);
}
