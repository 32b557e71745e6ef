/*
 * Renders a blockquote as a Section tagged "Blockquote" that holds its child blocks.
 */
using Markdig.Syntax;
using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class QuoteBlockRenderer : WpfObjectRenderer<QuoteBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, QuoteBlock obj)
    {
        Section quote = new()
        {
            Tag = "Blockquote"
        };

        // Child blocks go into quote.Blocks between the push and the pop, so nested quotes nest
        // their Sections.
        renderer.PushBlocks(quote.Blocks);
        renderer.WriteChildren(obj);
        renderer.PopBlocks();
        renderer.WriteBlock(quote);
    }
}
