/*
 * Renders a thematic break as a WPF Separator with a margin of 6 above and below, wrapped in a
 * BlockUIContainer.
 */
using Markdig.Syntax;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class ThematicBreakRenderer : WpfObjectRenderer<ThematicBreakBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, ThematicBreakBlock obj)
    {
        Separator separator = new()
        {
            Margin = new Thickness(0, 6, 0, 6)
        };

        renderer.WriteBlock(new BlockUIContainer(separator));
    }
}
