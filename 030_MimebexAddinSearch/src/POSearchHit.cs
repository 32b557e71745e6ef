/*
 * One search hit: its ContentType and Id, display text, tags and a float score.
 */
using System.Collections.Generic;

namespace Mimebex.AddinSearch;

public sealed record POSearchHit(
    ContentType ContentType,
    string Id,
    string Title,
    string? Description,
    string? Category,
    IReadOnlyList<string> Tags,
    float Score);
