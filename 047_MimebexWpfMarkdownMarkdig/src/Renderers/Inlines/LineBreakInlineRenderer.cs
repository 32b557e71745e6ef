/*
 * Maps a hard Markdown line break to a WPF LineBreak, and a soft break, a plain newline in the
 * source, to a single space Run.
 */
using System.Windows.Documents;
using Markdig.Syntax.Inlines;
using Mimebex.Wpf.Markdown.Markdig;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;

public sealed class LineBreakInlineRenderer : WpfObjectRenderer<LineBreakInline>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, LineBreakInline obj)
    {
        if (obj.IsHard)
            renderer.WriteInline(new LineBreak());
        else
            renderer.WriteInline(new Run(" "));
    }
}
