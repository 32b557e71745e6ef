/*
 * Converts a Markdig table into a WPF Table. Table here is the Markdig type, while the aliases
 * name the WPF ones.
 */
using Markdig.Extensions.Tables;
using Markdig.Syntax;
using DocumentTable = System.Windows.Documents.Table;
using DocumentTableCell = System.Windows.Documents.TableCell;
using DocumentTableRow = System.Windows.Documents.TableRow;
using DocumentTableRowGroup = System.Windows.Documents.TableRowGroup;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class TableRenderer : WpfObjectRenderer<Table>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, Table obj)
    {
        DocumentTable output = new();

        // Every Markdown row becomes its own row group, tagged by whether it is a header. A table
        // with a header and two rows therefore yields three groups: TableHeader, TableBody and
        // TableBody. Children that are not rows are skipped.
        foreach (Block block in (ContainerBlock)obj)
        {
            if (block is not TableRow row)
            {
                continue;
            }

            DocumentTableRowGroup group = new()
            {
                Tag = row.IsHeader ? "TableHeader" : "TableBody"
            };

            DocumentTableRow outputRow = new();

            foreach (Block cellBlock in (ContainerBlock)row)
            {
                // Children that are not cells are skipped.
                if (cellBlock is not TableCell cell)
                {
                    continue;
                }

                DocumentTableCell outputCell = new();
                // A cell's blocks are rendered into outputCell.Blocks. The pop restores the outer
                // target before the next cell.
                renderer.PushBlocks(outputCell.Blocks);
                renderer.WriteChildren(cell);
                renderer.PopBlocks();
                outputRow.Cells.Add(outputCell);
            }

            group.Rows.Add(outputRow);
            output.RowGroups.Add(group);
        }

        renderer.WriteBlock(output);
    }
}
