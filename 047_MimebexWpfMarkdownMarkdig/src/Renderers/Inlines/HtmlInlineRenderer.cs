/*
 * Renders raw inline HTML as literal text: the tag string becomes a plain Run, and null or empty
 * tags produce nothing.
 */
using System.Windows.Documents;
using Markdig.Syntax.Inlines;
using Mimebex.Wpf.Markdown.Markdig;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;

public sealed class HtmlInlineRenderer : WpfObjectRenderer<HtmlInline>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, HtmlInline obj)
    {
        if (string.IsNullOrEmpty(obj.Tag))
            return;
        renderer.WriteInline(new Run(obj.Tag));
    }
}
