/*
 * Shows Markdown text as a WPF FlowDocument and rebuilds it whenever any of its six dependency
 * properties changes. Each property registers OnRenderInputChanged, which calls Render. Render
 * builds a new FlowDocument with zero page padding and applies DocumentStyle when it is set. It
 * then parses the text with Pipeline, or MarkdigPipeline.Default when Pipeline is null, and lets
 * MarkdigFlowDocumentRenderer fill the document using the three resolvers. Null or empty Markdown
 * still produces an empty, styled document.
 */
using Markdig;
using Markdig.Syntax;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig.Controls;

public class MarkdownView : FlowDocumentScrollViewer
{
    /// <summary>
    /// The default is null. WPF calls the callback only when the stored value actually changes, so
    /// setting the same string again does not re-render.
    /// </summary>
    public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register(
        nameof(Markdown),
        typeof(string),
        typeof(MarkdownView),
        new PropertyMetadata(null, OnRenderInputChanged));

    public static readonly DependencyProperty DocumentStyleProperty = DependencyProperty.Register(
        nameof(DocumentStyle),
        typeof(Style),
        typeof(MarkdownView),
        new PropertyMetadata(null, OnRenderInputChanged));

    /// <summary>
    /// It is passed to each new MarkdigFlowDocumentRenderer, and the code-block renderers reach it
    /// through renderer.FencedCodeRenderer.
    /// </summary>
    public static readonly DependencyProperty FencedCodeRendererProperty = DependencyProperty.Register(
        nameof(FencedCodeRenderer),
        typeof(IFencedCodeRenderer),
        typeof(MarkdownView),
        new PropertyMetadata(null, OnRenderInputChanged));

    public static readonly DependencyProperty FileReferenceLinkResolverProperty = DependencyProperty.Register(
        nameof(FileReferenceLinkResolver),
        typeof(IFileReferenceLinkResolver),
        typeof(MarkdownView),
        new PropertyMetadata(null, OnRenderInputChanged));

    public static readonly DependencyProperty ImageResolverProperty = DependencyProperty.Register(
        nameof(ImageResolver),
        typeof(IMarkdownImageResolver),
        typeof(MarkdownView),
        new PropertyMetadata(null, OnRenderInputChanged));

    /// <summary>
    /// When this is null, Render falls back to MarkdigPipeline.Default.
    /// </summary>
    public static readonly DependencyProperty PipelineProperty = DependencyProperty.Register(
        nameof(Pipeline),
        typeof(MarkdownPipeline),
        typeof(MarkdownView),
        new PropertyMetadata(null, OnRenderInputChanged));

    public MarkdownView()
    {
    }

    public string Markdown
    {
        get => (string)GetValue(MarkdownProperty);
        set => SetValue(MarkdownProperty, value);
    }

    public Style DocumentStyle
    {
        get => (Style)GetValue(DocumentStyleProperty);
        set => SetValue(DocumentStyleProperty, value);
    }

    public IFencedCodeRenderer FencedCodeRenderer
    {
        get => (IFencedCodeRenderer)GetValue(FencedCodeRendererProperty);
        set => SetValue(FencedCodeRendererProperty, value);
    }

    public IFileReferenceLinkResolver FileReferenceLinkResolver
    {
        get => (IFileReferenceLinkResolver)GetValue(FileReferenceLinkResolverProperty);
        set => SetValue(FileReferenceLinkResolverProperty, value);
    }

    public IMarkdownImageResolver ImageResolver
    {
        get => (IMarkdownImageResolver)GetValue(ImageResolverProperty);
        set => SetValue(ImageResolverProperty, value);
    }

    public MarkdownPipeline Pipeline
    {
        get => (MarkdownPipeline)GetValue(PipelineProperty);
        set => SetValue(PipelineProperty, value);
    }

    /// <summary>
    /// All six properties share this callback. Setting Markdown and then Pipeline therefore parses
    /// and renders twice.
    /// </summary>
    private static void OnRenderInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MarkdownView view)
        {
            view.Render();
        }
    }

    private void Render()
    {
        // A new document on each render keeps blocks from the previous text from carrying over.
        FlowDocument document = new FlowDocument
        {
            PagePadding = new Thickness(0)
        };

        // When DocumentStyle is null, document.Style is left unassigned.
        if (DocumentStyle is not null)
        {
            document.Style = DocumentStyle;
        }

        string source = Markdown ?? string.Empty;

        // Parsing is skipped for empty text, so the document stays blank.
        if (!string.IsNullOrEmpty(source))
        {
            MarkdownPipeline pipeline = Pipeline ?? MarkdigPipeline.Default;
            // The global:: prefix is needed because inside this namespace, Markdig would resolve
            // to Mimebex.Wpf.Markdown.Markdig, and Markdown to the property.
            MarkdownDocument parsedDocument = global::Markdig.Markdown.Parse(source, pipeline);
            MarkdigFlowDocumentRenderer renderer = new(document, FencedCodeRenderer, FileReferenceLinkResolver, ImageResolver);
            // Setup lets the pipeline's extensions register their renderers on this instance. It
            // has to run before Render.
            pipeline.Setup(renderer);
            renderer.Render(parsedDocument);
        }

        // The document is assigned last, so the viewer switches to the finished document in one
        // step.
        Document = document;
    }
}
