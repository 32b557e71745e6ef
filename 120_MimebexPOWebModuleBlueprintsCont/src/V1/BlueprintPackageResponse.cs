using System.Collections.Generic;

namespace Mimebex.PO.Web.Module.Blueprints.Contracts.V1;

/// <summary>
/// The blueprint package delivered to the client, with the blueprints, their categories and tags.
/// </summary>
public sealed record BlueprintPackageResponse
{
    /// <summary>
    /// Hash of the package content.
    /// </summary>
    public required string Hash { get; init; }

    /// <summary>Timestamp of when the package content was assembled.</summary>
    public required string CreatedAt { get; init; }

    /// <summary>
    /// Required with no default, so each must be set, even if empty. Record equality compares these
    /// lists by reference, not item by item.
    /// </summary>
    public required IReadOnlyList<Blueprint> Blueprints { get; init; }
    public required IReadOnlyList<string> Categories { get; init; }
    public required IReadOnlyList<string> Tags { get; init; }
}
