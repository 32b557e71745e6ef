using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Markdig.Syntax.Inlines;
using Mimebex.Wpf.Markdown.Markdig;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;

public sealed class LinkInlineRenderer : WpfObjectRenderer<LinkInline>
{
    private static readonly HashSet<string> AllowedExternalSchemes = new(StringComparer.OrdinalIgnoreCase)
    {
        Uri.UriSchemeHttp,
        Uri.UriSchemeHttps,
        Uri.UriSchemeMailto,
    };

    protected override void Write(MarkdigFlowDocumentRenderer renderer, LinkInline obj)
    {
        // A null URL becomes empty, which fails every check below and ends as an inert link.
        var url = obj.Url ?? string.Empty;

        if (obj.IsImage)
        {
            // Markdig models inline images as a LinkInline with IsImage == true; the URL is the source.
            renderer.WriteInline(MarkdownImageRenderer.Render(url, renderer.ImageResolver));
            // Images return before their children are written, so alt text is not rendered.
            return;
        }

        var hyperlink = new Hyperlink();

        // Child text is rendered before the target is chosen, so every link keeps its label.
        renderer.PushInlines(hyperlink.Inlines);
        renderer.WriteChildren(obj);
        renderer.PopInlines();

        var resolver = renderer.LinkResolver;

        // The resolver is consulted before the external check, so a URL it claims is handled as a
        // file reference even if it is a web address. A resolved but null callback falls through.
        if (resolver is not null && resolver.TryResolve(url, out _, out var callback) && callback is not null)
        {
            hyperlink.ToolTip = url;
            hyperlink.Tag = "FileReferenceLink";
            hyperlink.Command = new RelayCommand(callback);
        }
        else if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && AllowedExternalSchemes.Contains(uri.Scheme))
        {
            hyperlink.NavigateUri = uri;
            hyperlink.RequestNavigate += OnRequestExternalNavigate;
        }
        else
        {
            // Unknown URL: leave the link present-but-inert so it doesn't look broken in the read view.
            hyperlink.ToolTip = url;
        }

        renderer.WriteInline(hyperlink);
    }

    private static void OnRequestExternalNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo { FileName = e.Uri.ToString(), UseShellExecute = true });
            // Handled is set only after the launch succeeds.
            e.Handled = true;
        }
        catch
        {
            // OS-level errors (no app associated with the URI scheme, etc.) shouldn't crash the read view.
        }
    }

    /// <summary>Minimal <see cref="ICommand"/> wrapping a callback so file references can be hooked without inventing a fake URI scheme.</summary>
    private sealed class RelayCommand : ICommand
    {
        private readonly Action execute;
        public RelayCommand(Action execute) => this.execute = execute;
        /// <summary>
        /// Execution never becomes unavailable, so the change event has nothing to raise.
        /// </summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => execute();
    }
}
