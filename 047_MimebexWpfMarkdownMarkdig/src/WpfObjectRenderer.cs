using Markdig.Renderers;
using Markdig.Syntax;

namespace Mimebex.Wpf.Markdown.Markdig;

/// <summary>
/// Convenience base that binds a Markdig object renderer to <see cref="MarkdigFlowDocumentRenderer"/>.
/// </summary>
/// <typeparam name="TObject">Markdig AST node type this renderer handles.</typeparam>
public abstract class WpfObjectRenderer<TObject> : MarkdownObjectRenderer<MarkdigFlowDocumentRenderer, TObject>
    where TObject : MarkdownObject
{
}
