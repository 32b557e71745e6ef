/*
 * Renders an exploration result as Markdown. The output starts with a header describing the source
 * entry, followed by one section per edge group listing each related target with its rounded
 * score. ExploreEdgeGroup pairs an edge type with its relations, and EdgeNames gives each section
 * a short lowercase title.
 */
using Mimebex.Content.Core.Authoring;

namespace Mimebex.Content.Core.Graph;

public sealed class ExploreResult
{
    public required ContentEntry Source { get; init; }
    public required IReadOnlyList<ExploreEdgeGroup> Groups { get; init; }

    /// <summary>
    /// Edge types missing from this map fall back to their enum name in section headings.
    /// </summary>
    private static readonly Dictionary<EdgeType, string> EdgeNames = new()
    {
        [EdgeType.Structural] = "structural",
        [EdgeType.FunctionReference] = "functions",
        [EdgeType.TagAffinity] = "tags",
        [EdgeType.HubAffinity] = "hub",
        [EdgeType.FacetAffinity] = "facets",
    };

    public string ToMarkdown()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"# {Source.Title}");
        sb.AppendLine($"**ID**: `{Source.Id.Raw}` | **Type**: {Source.Type} | **Hub**: {Source.Hub}");
        if (Source.Tags.Count > 0)
            sb.AppendLine($"**Tags**: {string.Join(", ", Source.Tags)}");
        if (Source.FunctionReferences.Count > 0)
            sb.AppendLine($"**Functions**: {string.Join(", ", Source.FunctionReferences)}");
        sb.AppendLine();

        // With no groups, the output is the header plus a placeholder line instead of sections.
        if (Groups.Count == 0)
        {
            sb.AppendLine("_No related content found._");
            return sb.ToString().TrimEnd();
        }

        foreach (var group in Groups)
        {
            var name = EdgeNames.GetValueOrDefault(group.Edge, group.Edge.ToString());
            sb.AppendLine($"## {name} ({group.Items.Count})");
            foreach (var rel in group.Items)
                sb.AppendLine($"- `{rel.Target.Id.Raw}` — {rel.Target.Title} ({rel.Target.Type}, score: {Math.Round(rel.Score, 3)})");
            sb.AppendLine();
        }

        // TrimEnd drops the blank line left after the last section.
        return sb.ToString().TrimEnd();
    }
}

public sealed class ExploreEdgeGroup
{
    public required EdgeType Edge { get; init; }
    public required IReadOnlyList<ContentRelation> Items { get; init; }
}
