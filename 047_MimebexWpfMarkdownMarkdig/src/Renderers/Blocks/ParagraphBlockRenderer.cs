/*
 * Renders a paragraph by collecting its inline children into a new WPF Paragraph and appending it.
 */
using Markdig.Syntax;
using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class ParagraphBlockRenderer : WpfObjectRenderer<ParagraphBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, ParagraphBlock obj)
    {
        Paragraph paragraph = new();
        // The push and the pop bracket WriteChildren so that inline output lands in this paragraph
        // and not its parent.
        renderer.PushInlines(paragraph.Inlines);
        renderer.WriteChildren(obj.Inline);
        renderer.PopInlines();
        renderer.WriteBlock(paragraph);
    }
}
