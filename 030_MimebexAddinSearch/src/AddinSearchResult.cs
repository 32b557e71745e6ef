/*
 * Pairs hits with a separate total count; Empty is a shared zero-hit instance.
 */
using System.Collections.Generic;

namespace Mimebex.AddinSearch;

public sealed record AddinSearchResult(IReadOnlyList<POSearchHit> Hits, int TotalCount)
{
    public static readonly AddinSearchResult Empty = new(System.Array.Empty<POSearchHit>(), 0);
}
