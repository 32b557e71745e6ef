/*
 * Try-pattern contract that maps a link URL to an optional line and an optional action.
 */
using System;

namespace Mimebex.Wpf.Markdown.Markdig;

public interface IFileReferenceLinkResolver
{
    bool TryResolve(string url, out int? line, out Action? openAction);
}
