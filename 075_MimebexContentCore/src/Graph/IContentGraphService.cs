/*
 * Declares lookups of relations for a content id and an exploration result whose size defaults to
 * fifteen.
 */
using Mimebex.Content.Core.Authoring;

namespace Mimebex.Content.Core.Graph;

public interface IContentGraphService
{
    IReadOnlyList<ContentRelation> GetRelated(
        string cid,
        ContentGraphOptions? options = null);

    ExploreResult Explore(string contentId, int maxResults = 15);
}
