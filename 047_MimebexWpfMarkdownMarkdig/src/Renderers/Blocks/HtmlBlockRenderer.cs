/*
 * Shows a raw HTML block's source as literal text in a Paragraph, without interpreting it.
 */
using Markdig.Syntax;
using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class HtmlBlockRenderer : WpfObjectRenderer<HtmlBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, HtmlBlock obj)
    {
        string html = obj.Lines.ToString();
        // An empty HTML block adds nothing to the document.
        if (string.IsNullOrEmpty(html))
        {
            return;
        }

        Paragraph paragraph = new(new Run(html));
        renderer.WriteBlock(paragraph);
    }
}
