/*
 * Try-pattern contract that maps an image URL to a local file path.
 */
namespace Mimebex.Wpf.Markdown.Markdig;

public interface IMarkdownImageResolver
{
    bool TryResolveLocalPath(string url, out string fullPath);
}
