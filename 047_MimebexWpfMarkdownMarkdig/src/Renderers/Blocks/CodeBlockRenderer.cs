/*
 * Renders indented code blocks through renderer.FencedCodeRenderer with an empty language, then
 * appends the resulting Block.
 */
using Markdig.Syntax;
using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class CodeBlockRenderer : WpfObjectRenderer<CodeBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, CodeBlock obj)
    {
        // FencedCodeBlock derives from CodeBlock, so returning here leaves fenced blocks to
        // FencedCodeBlockRenderer.
        if (obj is FencedCodeBlock)
        {
            return;
        }

        string codeText = obj.Lines.ToString();
        System.Windows.Documents.Block codeBlock = renderer.FencedCodeRenderer.Render(codeText, string.Empty);
        renderer.WriteBlock(codeBlock);
    }
}
