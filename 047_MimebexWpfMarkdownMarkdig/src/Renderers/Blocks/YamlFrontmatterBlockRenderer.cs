/*
 * Writes nothing, so YAML front matter adds no content to the rendered document.
 */
using Markdig.Extensions.Yaml;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Blocks;

public sealed class YamlFrontmatterBlockRenderer : WpfObjectRenderer<YamlFrontMatterBlock>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, YamlFrontMatterBlock obj)
    {
    }
}
