namespace Mimebex.Content.Core.Graph;

/// <summary>A related content item with the edge type and composite score.</summary>
public sealed class ContentRelation
{
	public required ContentEntry Target { get; init; }
	public required EdgeType Edge { get; init; }
	/// <summary>
	/// Edge names the link to Target, and Score is its composite ranking value.
	/// </summary>
	public required double Score { get; init; }
}
