using Markdig.Renderers;
using Markdig.Syntax;
using System.Windows.Documents;
using Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;
using Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;
using MarkdigRenderer = Markdig.Renderers.RendererBase;
using Block = System.Windows.Documents.Block;

namespace Mimebex.Wpf.Markdown.Markdig;

/// <summary>
/// Custom Markdig renderer that walks an AST and emits WPF <see cref="Block"/>s and <see cref="Inline"/>s
/// into a target <see cref="FlowDocument"/>. Renderers registered via the standard Markdig
/// <see cref="RendererBase.ObjectRenderers"/> collection can either call <see cref="WriteBlock"/>/<see cref="WriteInline"/>
/// directly, or push a new collection onto the appropriate stack via <see cref="PushBlocks"/>/<see cref="PushInlines"/>
/// to wrap their children inside a container (Quote, List, Hyperlink, Emphasis span).
/// </summary>
public sealed class MarkdigFlowDocumentRenderer : MarkdigRenderer
{
    private readonly Stack<BlockCollection> _blockStack = new();
    private readonly Stack<InlineCollection> _inlineStack = new();

    /// <summary>
    /// Null resolvers are allowed. Links then open only web and mail addresses, and only web or
    /// embedded images load.
    /// </summary>
    public MarkdigFlowDocumentRenderer(
        FlowDocument document,
        IFencedCodeRenderer? codeRenderer = null,
        IFileReferenceLinkResolver? linkResolver = null,
        IMarkdownImageResolver? imageResolver = null)
    {
        Document = document ?? throw new ArgumentNullException(nameof(document));
        FencedCodeRenderer = codeRenderer ?? PlainTextFencedCodeRenderer.Instance;
        LinkResolver = linkResolver;
        ImageResolver = imageResolver;
        // The root collection is pushed first, so CurrentBlocks is never empty. A wrapper renderer
        // must pop exactly what it pushed.
        _blockStack.Push(document.Blocks);

        // Markdig uses the first registered renderer whose node type matches, subclasses included.
        // YAML, math and fenced blocks derive from CodeBlock, so they must stay ahead of
        // CodeBlockRenderer.
        ObjectRenderers.Add(new YamlFrontmatterBlockRenderer());
        ObjectRenderers.Add(new MathBlockRenderer());
        ObjectRenderers.Add(new FencedCodeBlockRenderer());
        ObjectRenderers.Add(new CodeBlockRenderer());
        ObjectRenderers.Add(new HeadingBlockRenderer());
        ObjectRenderers.Add(new ParagraphBlockRenderer());
        ObjectRenderers.Add(new ListBlockRenderer());
        ObjectRenderers.Add(new QuoteBlockRenderer());
        ObjectRenderers.Add(new TableRenderer());
        ObjectRenderers.Add(new ThematicBreakRenderer());
        ObjectRenderers.Add(new HtmlBlockRenderer());

        ObjectRenderers.Add(new LiteralInlineRenderer());
        ObjectRenderers.Add(new EmphasisInlineRenderer());
        ObjectRenderers.Add(new CodeInlineRenderer());
        ObjectRenderers.Add(new LinkInlineRenderer());
        ObjectRenderers.Add(new AutolinkInlineRenderer());
        ObjectRenderers.Add(new MathInlineRenderer());
        ObjectRenderers.Add(new LineBreakInlineRenderer());
        ObjectRenderers.Add(new HtmlInlineRenderer());
    }

    public FlowDocument Document { get; }
    public IFencedCodeRenderer FencedCodeRenderer { get; }
    public IFileReferenceLinkResolver? LinkResolver { get; }
    public IMarkdownImageResolver? ImageResolver { get; }

    /// <summary>The current trailing block collection — equals the document root except while a wrapper is in flight.</summary>
    public BlockCollection CurrentBlocks => _blockStack.Peek();

    /// <summary>The current trailing inline collection (paragraphs, hyperlinks, emphasis spans, etc.).</summary>
    public InlineCollection? CurrentInlines => _inlineStack.Count > 0 ? _inlineStack.Peek() : null;

    public void PushBlocks(BlockCollection blocks) => _blockStack.Push(blocks);
    public void PopBlocks() => _blockStack.Pop();

    public void PushInlines(InlineCollection inlines) => _inlineStack.Push(inlines);
    public void PopInlines() => _inlineStack.Pop();

    public void WriteBlock(Block block) => CurrentBlocks.Add(block);

    /// <summary>
    /// An inline written while no inline collection is open is dropped without error.
    /// </summary>
    public void WriteInline(Inline inline)
    {
        var inlines = CurrentInlines;
        inlines?.Add(inline);
    }

    /// <summary>
    /// Output is added to Document as the tree is walked, and that same document is returned.
    /// </summary>
    public override object Render(MarkdownObject markdownObject)
    {
        Write(markdownObject);
        return Document;
    }
}
