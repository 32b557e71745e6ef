/*
 * Emits inline code as a single Run holding the span's raw content, tagged "CodeSpan", with no
 * formatting set here.
 */
using System.Windows.Documents;
using Markdig.Syntax.Inlines;
using Mimebex.Wpf.Markdown.Markdig;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;

public sealed class CodeInlineRenderer : WpfObjectRenderer<CodeInline>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, CodeInline obj)
        => renderer.WriteInline(new Run(obj.Content) { Tag = "CodeSpan" });
}
