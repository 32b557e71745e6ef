namespace Mimebex.Content.Core.Graph;

/// <summary>
/// Configure signal scoring and result filtering for graph traversal.
/// All fields have sensible defaults.
/// </summary>
public sealed class ContentGraphOptions
{
	/// <summary>
	/// Maximum related items to return. Default: 10.
	/// </summary>
	public int MaxResults { get; init; } = 10;

	/// <summary>
	/// Minimum score (0–1) a candidate must reach to be included. Default: 0.01.
	/// </summary>
	public double MinScore { get; init; } = 0.01;

	/// <summary>
	/// If set, only return items of these types. Null = all types.
	/// </summary>
	public IReadOnlyList<ContentType>? TypeFilter { get; init; }

	/// <summary>
	/// If set, only traverse and return items connected by these edge types.
	/// Null = all edge types.
	/// </summary>
	public IReadOnlyList<EdgeType>? EdgeFilter { get; init; }
}
