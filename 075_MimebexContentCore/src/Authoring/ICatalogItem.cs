/*
 * Declares a single read-only string Id for implementing items.
 */
namespace Mimebex.Content.Core.Authoring;

public interface ICatalogItem
{
    string Id { get; }
}
