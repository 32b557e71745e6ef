/*
 * Renders inline math as a formula at scale 14, aligned to the bottom of the text line, inside an
 * InlineUIContainer.
 */
using Markdig.Extensions.Mathematics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using WpfMath.Controls;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;

public sealed class MathInlineRenderer : WpfObjectRenderer<MathInline>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, MathInline obj)
    {
        string mathText = obj.Content.ToString();
        FrameworkElement content;

        // If building the formula control throws, the raw text is written instead as a red italic
        // Run between single $ marks.
        try
        {
            content = new FormulaControl
            {
                Formula = mathText,
                Scale = 14,
                VerticalAlignment = VerticalAlignment.Bottom
            };
        }
        catch
        {
            renderer.WriteInline(new Run("$" + mathText + "$")
            {
                Foreground = Brushes.Red,
                FontStyle = FontStyles.Italic
            });
            // The return stops the fallback from also writing an InlineUIContainer.
            return;
        }

        // Setting BaselineAlignment to TextBottom lines up the bottom of the formula with the
        // bottom of the surrounding text.
        renderer.WriteInline(new InlineUIContainer(content)
        {
            BaselineAlignment = BaselineAlignment.TextBottom
        });
    }
}
