/*
 * Turns a Markdig autolink into a WPF Hyperlink whose visible text is the raw URL, then appends it
 * to the renderer's current inline collection.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using Markdig.Syntax.Inlines;
using Mimebex.Wpf.Markdown.Markdig;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;

/// <summary>
/// Renders Markdig autolinks (<c>&lt;https://...&gt;</c>) as clickable hyperlinks showing the URL itself.
/// </summary>
public sealed class AutolinkInlineRenderer : WpfObjectRenderer<AutolinkInline>
{
    protected override void Write(MarkdigFlowDocumentRenderer renderer, AutolinkInline obj)
    {
        var hyperlink = new Hyperlink(new Run(obj.Url));

        // Only absolute http, https and mailto URIs get a NavigateUri and click handler; any other
        // scheme or unparsable text still renders as a hyperlink but does nothing when clicked.
        if (Uri.TryCreate(obj.Url, UriKind.Absolute, out var uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
        {
            hyperlink.NavigateUri = uri;
            hyperlink.RequestNavigate += (_, e) =>
            {
                // see LinkInlineRenderer.OnRequestExternalNavigate
                try { Process.Start(new ProcessStartInfo { FileName = e.Uri.ToString(), UseShellExecute = true }); e.Handled = true; } catch { }
            };
        }

        renderer.WriteInline(hyperlink);
    }
}
