/*
 * Writes literal text as a Run into the current inline collection, skipping empty content so no
 * empty Runs are created.
 */
using System.Windows.Documents;
using Markdig.Syntax.Inlines;
using Mimebex.Wpf.Markdown.Markdig;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;

public sealed class LiteralInlineRenderer : WpfObjectRenderer<LiteralInline>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, LiteralInline obj)
    {
        var content = obj.Content.ToString();
        if (string.IsNullOrEmpty(content))
            return;
        renderer.WriteInline(new Run(content));
    }
}
