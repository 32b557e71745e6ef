/*
 * Renders a heading as a Paragraph whose inline children are written into it, tagged with its
 * level.
 */
using Markdig.Syntax;
using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class HeadingBlockRenderer : WpfObjectRenderer<HeadingBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, HeadingBlock obj)
    {
        // The tag is built from the level, so a level 2 heading gets the Tag "Heading2".
        Paragraph heading = new()
        {
            Tag = $"Heading{obj.Level}"
        };

        // Inline renderers append to the top collection until PopInlines, so the push and the pop
        // must wrap WriteChildren.
        renderer.PushInlines(heading.Inlines);
        renderer.WriteChildren(obj.Inline);
        renderer.PopInlines();
        renderer.WriteBlock(heading);
    }
}
