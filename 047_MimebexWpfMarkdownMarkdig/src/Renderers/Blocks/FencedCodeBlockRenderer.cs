/*
 * Passes fenced code text and its info string to renderer.FencedCodeRenderer and appends the
 * returned Block.
 */
using Markdig.Syntax;
using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class FencedCodeBlockRenderer : WpfObjectRenderer<FencedCodeBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, FencedCodeBlock obj)
    {
        string codeText = obj.Lines.ToString();
        // For example, a fence opened with ```csharp gives "csharp". A missing info string becomes
        // "".
        string language = obj.Info ?? string.Empty;
        System.Windows.Documents.Block codeBlock = renderer.FencedCodeRenderer.Render(codeText, language);
        renderer.WriteBlock(codeBlock);
    }
}
