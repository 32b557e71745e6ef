/*
 * Record read from the packed gzip resource, holding a creation stamp and the required item list.
 */
using System.Collections.Generic;
using Mimebex.PO.Web.Api.Contracts.Common;

namespace Mimebex.Content.V2.Packs;

public sealed record PackedContentPackage
{
    public string CreatedAt { get; init; } = "";
    public required IReadOnlyList<PackedContentItem> Items { get; init; }
}
