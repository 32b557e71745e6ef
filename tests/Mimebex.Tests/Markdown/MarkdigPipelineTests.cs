using Markdig;
using Markdig.Extensions.Mathematics;
using Markdig.Extensions.Yaml;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using Mimebex.Wpf.Markdown.Markdig;

namespace Mimebex.Tests.Markdown;

/// <summary>The shared pipeline the Markdown viewer parses with (the WPF rendering itself is not run here).</summary>
public class MarkdigPipelineTests
{
    static List<T> All<T>(MarkdownDocument doc) where T : MarkdownObject => doc.Descendants<T>().ToList();

    [Fact]
    public void Pipeline_ReadsFrontMatterMathAndTables()
    {
        var doc = Markdig.Markdown.Parse("---\ntitle: Gas rate\n---\nRate $q = C p^2$\n\n$$\nq = 1\n$$\n\n| a | b |\n|---|---|\n| 1 | 2 |\n", MarkdigPipeline.Default);

        Assert.Single(All<YamlFrontMatterBlock>(doc));
        Assert.Equal("q = C p^2", All<MathInline>(doc).Single().Content.ToString());
        Assert.Single(All<MathBlock>(doc));
        Assert.Single(All<Markdig.Extensions.Tables.Table>(doc));
    }

    [Fact]
    public void EmphasisExtras_KeepSuperscriptOff_ButSubscriptAndStrikethroughOn()
    {
        // Emphasis extras are registered before the advanced set, so superscript stays off.
        var doc = Markdig.Markdown.Parse("x^2^ H~2~O ~~old~~", MarkdigPipeline.Default);

        var emphasis = All<EmphasisInline>(doc).Select(e => (e.DelimiterChar, e.DelimiterCount)).ToList();
        Assert.Equal([('~', 1), ('~', 2)], emphasis);
        Assert.Contains("x^2^", string.Concat(All<LiteralInline>(doc).Select(l => l.Content.ToString())));
    }
}
