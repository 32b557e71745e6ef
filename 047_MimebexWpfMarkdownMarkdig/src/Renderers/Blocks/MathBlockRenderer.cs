/*
 * Renders a display math block as a centered formula at scale 18 inside a BlockUIContainer tagged
 * "MathBlock".
 */
using Markdig.Extensions.Mathematics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WpfMath.Controls;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class MathBlockRenderer : WpfObjectRenderer<MathBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, MathBlock obj)
    {
        string mathText = obj.Lines.ToString();
        FrameworkElement content;

        // If building the formula control throws, a red italic TextBlock showing the raw text
        // between $$ marks takes its place. Both paths produce the same tagged container.
        try
        {
            content = new FormulaControl
            {
                Formula = mathText,
                Scale = 18,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
        }
        catch
        {
            content = new TextBlock
            {
                Text = "$$" + mathText + "$$",
                Foreground = Brushes.Red,
                FontStyle = FontStyles.Italic
            };
        }

        renderer.WriteBlock(new BlockUIContainer(content)
        {
            Tag = "MathBlock"
        });
    }
}
