using Markdig.Extensions.EmphasisExtras;
using static Markdig.MarkdownExtensions;

namespace Mimebex.Wpf.Markdown.Markdig;

/// <summary>
/// Single shared pipeline pre-configured with the Markdig extensions a viewer surface needs
/// (currently: YAML frontmatter, emphasis extras without superscript, the advanced extension set,
/// LaTeX math, auto-identifiers). The pipeline is constructed only once.
/// </summary>
public static class MarkdigPipeline
{
    /// <summary>
    /// Emphasis extras must come before UseAdvancedExtensions, which also adds them with every
    /// option. Markdig keeps the first registration of an extension, so superscript stays off.
    /// </summary>
    public static global::Markdig.MarkdownPipeline Default { get; } = new global::Markdig.MarkdownPipelineBuilder()
        .UseYamlFrontMatter()
        .UseEmphasisExtras(EmphasisExtraOptions.Strikethrough | EmphasisExtraOptions.Subscript | EmphasisExtraOptions.Inserted | EmphasisExtraOptions.Marked)
        .UseAdvancedExtensions()
        .UseMathematics()
        .UseAutoIdentifiers()
        .Build();
}
