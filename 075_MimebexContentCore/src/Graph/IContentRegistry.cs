/*
 * Declares read access to content entries: all of them, nullable lookups by cid or slug, and lists
 * by type, hub or function reference.
 */
using Mimebex.Content.Core.Authoring;

namespace Mimebex.Content.Core.Graph;

public interface IContentRegistry
{
    IReadOnlyList<ContentEntry> All { get; }
    ContentEntry? GetByCid(string cid);
    IReadOnlyList<ContentEntry> GetByType(ContentType type);
    IReadOnlyList<ContentEntry> GetByHub(string hub);
    IReadOnlyList<ContentEntry> GetByFunctionReference(string functionName);
    ContentEntry? GetBySlug(string slug);
}
