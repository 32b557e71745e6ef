/*
 * Converts a Markdown list into a WPF List with decimal markers when it is ordered and disc
 * markers otherwise.
 */
using Markdig.Syntax;
using System.Windows.Documents;
using TextMarkerStyle = System.Windows.TextMarkerStyle;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class ListBlockRenderer : WpfObjectRenderer<ListBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, ListBlock obj)
    {
        List list = new()
        {
            MarkerStyle = obj.IsOrdered ? TextMarkerStyle.Decimal : TextMarkerStyle.Disc
        };

        // Children that are not ListItemBlock are skipped.
        foreach (global::Markdig.Syntax.Block block in (ContainerBlock)obj)
        {
            if (block is not ListItemBlock itemBlock)
            {
                continue;
            }

            ListItem item = new();
            // Each item's child blocks go into its own Blocks collection, and the pop restores the
            // outer target before the item is added.
            renderer.PushBlocks(item.Blocks);
            renderer.WriteChildren(itemBlock);
            renderer.PopBlocks();
            list.ListItems.Add(item);
        }

        renderer.WriteBlock(list);
    }
}
