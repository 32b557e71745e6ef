// Wire shape of the taxonomy V2 package that TaxonomyApiClient downloads; no part of the project
// held it, so it is written from its reader (Mimebex.PO.Content.Services.CachedV2TaxonomySource).
namespace Mimebex.PO.Web.Module.Taxonomy.Contracts.V2;

/// <summary>
/// The whole taxonomy tree, versioned by <see cref="Hash"/>.
/// </summary>
public sealed record TaxonomyPackageResponse
{
    public string Hash { get; init; } = string.Empty;
    public List<TaxonomyNodeDto>? Roots { get; init; }
}

public sealed record TaxonomyNodeDto
{
    public string? Slug { get; init; }
    public string? Label { get; init; }
    public string? Description { get; init; }
    public int Level { get; init; }
    public int Order { get; init; }
    public List<TaxonomyNodeDto>? Children { get; init; }
    public List<TaxonomyItemDto>? Items { get; init; }
}

/// <summary>
/// A library item linked in a node; <see cref="Kind"/> names a TaxonomyItemKind member.
/// </summary>
public sealed record TaxonomyItemDto
{
    public string Id { get; init; } = string.Empty;
    public string? Kind { get; init; }
    public int Order { get; init; }
}
