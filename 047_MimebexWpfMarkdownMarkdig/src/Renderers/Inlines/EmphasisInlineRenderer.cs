/*
 * Converts a Markdig emphasis node into a WPF Span carrying strikethrough, bold or italic, and
 * renders the node's children inside that span.
 */
using System.Windows;
using System.Windows.Documents;
using Markdig.Syntax.Inlines;
using Mimebex.Wpf.Markdown.Markdig;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;

public sealed class EmphasisInlineRenderer : WpfObjectRenderer<EmphasisInline>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, EmphasisInline obj)
    {
        Span wrapper;

        // Only a double tilde becomes strikethrough; any other double delimiter becomes bold, so
        // ==marked== and ++inserted++ also render bold, while single-delimiter nodes such as *x*
        // or ~sub~ render italic.
        if (obj.DelimiterChar == '~' && obj.DelimiterCount == 2)
            wrapper = MakeSpan(textDecorations: TextDecorations.Strikethrough);
        else if (obj.DelimiterCount == 2)
            wrapper = MakeSpan(weight: FontWeights.Bold);
        else
            wrapper = MakeSpan(style: FontStyles.Italic);

        // Children are written into the span while its collection is pushed; the pop must follow
        // WriteChildren so later siblings go back to the outer collection, where the finished span
        // is then added.
        renderer.PushInlines(wrapper.Inlines);
        renderer.WriteChildren(obj);
        renderer.PopInlines();

        renderer.WriteInline(wrapper);
    }

    /// <summary>
    /// Only non-null arguments are applied, so unset properties keep inheriting from the parent
    /// element.
    /// </summary>
    private static Span MakeSpan(FontStyle? style = null, FontWeight? weight = null, TextDecorationCollection? textDecorations = null)
    {
        var span = new Span();
        if (style is not null) span.FontStyle = style.Value;
        if (weight is not null) span.FontWeight = weight.Value;
        if (textDecorations is not null) span.TextDecorations = textDecorations;
        return span;
    }
}
