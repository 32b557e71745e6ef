using System.Collections.Immutable;
using System.Text.RegularExpressions;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Mimebex.Content.Core.Parsing;

/// <summary>
/// Strips YAML frontmatter delimited by <c>---</c> lines and deserialises it
/// into <see cref="ContentMeta"/>. Only <c>cid</c>, <c>hub</c>, <c>tags</c>,
/// and <c>facets</c> are parsed; all other fields are ignored here.
/// </summary>
public static partial class FrontmatterParser
{
	/// <summary>
	/// Returns the parsed metadata, or <c>null</c> when no valid frontmatter
	/// is found or <c>cid</c>/<c>hub</c> are absent.
	/// </summary>
	public static ContentMeta? Parse(string markdown)
	{
		var (yaml, _) = ExtractRaw(markdown);
		// A null result covers both "no header block" and "header without cid or hub".
		return yaml is null ? null : DeserializeFrontmatter(yaml);
	}

	/// <summary>
	/// Strips frontmatter and returns both the parsed metadata and the body.
	/// Body is the raw input unchanged when no valid frontmatter is found.
	/// </summary>
	public static (ContentMeta? Metadata, string Body) ParseWithBody(string markdown)
	{
		var (yaml, body) = ExtractRaw(markdown);
		// When a block exists but cid or hub is missing, the body is still stripped while the
		// metadata is null.
		return yaml is null ? (null, markdown) : (DeserializeFrontmatter(yaml), body);
	}

	/// <summary>
	/// Strips the standard <c>---</c> … <c>---</c> block from <paramref name="markdown"/>.
	/// Returns <c>(null, markdown)</c> when the document has no valid frontmatter block.
	/// </summary>
	public static (string? Yaml, string Body) ExtractRaw(string markdown)
	{
		if (string.IsNullOrEmpty(markdown))
		{
			return (null, markdown);
		}

		var match = FrontmatterRegex().Match(markdown);
		if (!match.Success)
		{
			return (null, markdown);
		}

		// TrimStart removes only leading line breaks after the closing delimiter, not spaces or
		// tabs.
		return (match.Groups["yaml"].Value, markdown[(match.Index + match.Length)..].TrimStart('\r', '\n'));
	}

	private static ContentMeta? DeserializeFrontmatter(string yaml)
	{
		var deserializer = new DeserializerBuilder()
			.WithNamingConvention(CamelCaseNamingConvention.Instance)
			.IgnoreUnmatchedProperties()
			.Build();

		var raw = deserializer.Deserialize<FrontmatterYaml>(yaml);

		// Both fields must be non-empty, otherwise the whole header is rejected. An empty or
		// comment-only header deserialises to null and is rejected the same way.
		if (string.IsNullOrEmpty(raw?.Cid) || string.IsNullOrEmpty(raw.Hub))
		{
			return null;
		}

		// Facet keys are looked up ignoring case from here on, so "Type" and "type" name the same
		// facet.
		var facets = raw.Facets is { Count: > 0 }
			? raw.Facets.ToImmutableDictionary(StringComparer.OrdinalIgnoreCase)
			: System.Collections.Immutable.ImmutableDictionary<string, string>.Empty;

		return new ContentMeta
		{
			Cid = raw.Cid,
			Hub = raw.Hub,
			Tags = raw.Tags ?? new List<string>(),
			Facets = facets,
		};
	}

	private sealed class FrontmatterYaml
	{
		/// <summary>
		/// With camelCase naming these bind to the YAML keys cid, hub, tags and facets.
		/// </summary>
		public string? Cid { get; set; }
		public string? Hub { get; set; }
		public List<string>? Tags { get; set; }
		public Dictionary<string, string>? Facets { get; set; }
	}

	/// <summary>
	/// Without Multiline, '^' anchors at the very start of the input, so a leading blank line means
	/// no header. The lazy match stops at the first closing "---", which must itself be followed by
	/// a line break.
	/// </summary>
	[GeneratedRegex(@"^---\s*\r?\n(?<yaml>.*?)\r?\n---\s*\r?\n", RegexOptions.Singleline)]
	private static partial Regex FrontmatterRegex();
}
