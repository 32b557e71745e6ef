using System.Windows.Documents;

namespace Mimebex.Wpf.Markdown.Markdig;

/// <summary>
/// Fallback renderer: emits a plain paragraph of the code, tagged "CodeBlock", with no per-language styling.
/// Another <see cref="IFencedCodeRenderer"/> can be passed to <see cref="MarkdigFlowDocumentRenderer"/> instead.
/// </summary>
public sealed class PlainTextFencedCodeRenderer : IFencedCodeRenderer
{
    /// <summary>
    /// Holds no state, so one shared instance serves every renderer.
    /// </summary>
    public static PlainTextFencedCodeRenderer Instance { get; } = new();

    /// <summary>
    /// The language hint is ignored; the "CodeBlock" tag is the only styling hook.
    /// </summary>
    public Block Render(string code, string? language)
        => new Paragraph(new Run(code)) { Tag = "CodeBlock" };
}
