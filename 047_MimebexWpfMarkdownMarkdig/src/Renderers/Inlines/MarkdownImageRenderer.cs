/*
 * Builds the inline element for a Markdown image, trying three sources in order: base64 data URIs
 * decoded in place, http(s) URLs downloaded in the background, and other URLs mapped to local
 * files by the optional resolver. A loaded image becomes an InlineUIContainer hosting a
 * size-capped Image with a context menu to open it, copy its URL or save it; anything that cannot
 * be loaded becomes a bracketed text placeholder. Remote images return an empty Image at once and
 * get their source later on the dispatcher that created them.
 */
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Win32SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace Mimebex.Wpf.Markdown.Markdig.Renderers.Inlines;

public static class MarkdownImageRenderer
{
    /// <summary>
    /// Images show at natural size up to 600x400; Uniform stretch with DownOnly in CreateImage
    /// shrinks larger ones and never enlarges smaller ones, so a 1200x400 image displays at
    /// 600x200.
    /// </summary>
    private const double MaxImageWidth = 600;
    private const double MaxImageHeight = 400;

    public const string OpenOriginalHeader = "Open Original";
    public const string CopyUrlHeader = "Copy URL";
    public const string SaveImageAsHeader = "Save Image As...";

    /// <summary>
    /// One HttpClient, created on the first remote image and reused for every download; each
    /// request gives up after 30 seconds.
    /// </summary>
    private static readonly Lazy<HttpClient> SharedHttpClient = new(() => new HttpClient { Timeout = TimeSpan.FromSeconds(30) });

    public static Inline Render(string url, IMarkdownImageResolver? resolver)
    {
        // Data URIs are handled before any Uri parsing and never reach the resolver; one that
        // fails to decode goes straight to the placeholder.
        if (url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
        {
            if (TryDecodeDataUri(url, out var payload, out var bitmap) && bitmap is not null)
                return CreateImageInline(bitmap, url, savePayload: payload);

            return Fallback(url);
        }

        // Other absolute schemes, such as file, fall through to the resolver step below.
        if (Uri.TryCreate(url, UriKind.Absolute, out var absolute) &&
            (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
        {
            return CreateHttpImageInline(absolute, url);
        }

        // Everything else needs a resolver that maps the URL to a non-empty local path whose file
        // loads as a bitmap; without a resolver the result is always placeholder text.
        if (resolver is not null && resolver.TryResolveLocalPath(url, out var local) && !string.IsNullOrEmpty(local) &&
            TryLoadFromFile(local, out var bmp) && bmp is not null)
        {
            return CreateImageInline(bmp, url, sourcePath: local);
        }

        return Fallback(url);
    }

    /// <summary>
    /// For example, url "a.png" renders as the text "[image: a.png]".
    /// </summary>
    private static Inline Fallback(string url) => new Run("[image: " + url + "]");

    private static Inline CreateImageInline(BitmapImage bitmap, string originalUrl, byte[]? savePayload = null, string? sourcePath = null)
    {
        var image = CreateImage(bitmap, originalUrl, savePayload, sourcePath);
        return new InlineUIContainer(image)
        {
            BaselineAlignment = BaselineAlignment.Baseline,
        };
    }

    private static Inline CreateHttpImageInline(Uri uri, string originalUrl)
    {
        // Created with no source so the container can be returned and laid out before the download
        // finishes.
        var image = CreateImage(source: null, originalUrl: originalUrl);
        var container = new InlineUIContainer(image) { BaselineAlignment = BaselineAlignment.Baseline };

        var imageRef = image;
        var containerRef = container;
        // Captured before Task.Run because the download continues on a pool thread, and the Image
        // may only be changed through the dispatcher that owns it.
        var startedOnUi = imageRef.Dispatcher;

        _ = Task.Run(async () =>
        {
            try
            {
                var bytes = await SharedHttpClient.Value.GetByteArrayAsync(uri).ConfigureAwait(false);

                await startedOnUi.InvokeAsync(() =>
                {
                    // Decoding runs on the UI thread; OnLoad reads the whole stream during
                    // EndInit, so disposing the MemoryStream afterwards leaves the image intact,
                    // and Freeze makes the bitmap usable across threads.
                    using var ms = new MemoryStream(bytes);
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = ms;
                    bi.EndInit();
                    bi.Freeze();
                    imageRef.Source = bi;
                });
            }
            catch (Exception)
            {
                // A failed or timed-out download replaces the Image with placeholder text inside
                // the same container.
                await startedOnUi.InvokeAsync(() => { containerRef.Child = new TextBlock { Text = "[image: " + originalUrl + "]" }; });
            }
        });

        return container;
    }

    private static Image CreateImage(BitmapSource? source, string originalUrl, byte[]? savePayload = null, string? sourcePath = null)
    {
        var image = new Image
        {
            Source = source,
            MaxWidth = MaxImageWidth,
            MaxHeight = MaxImageHeight,
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            HorizontalAlignment = HorizontalAlignment.Left,
            ToolTip = originalUrl,
        };

        // The menu reads the Image's Source at click time, so Save for a remote image uses
        // whatever bitmap the download has filled in by then.
        image.ContextMenu = BuildContextMenu(originalUrl, () => image.Source as BitmapSource, savePayload, sourcePath);
        return image;
    }

    private static System.Windows.Controls.ContextMenu BuildContextMenu(
        string originalUrl,
        Func<BitmapSource?> sourceProvider,
        byte[]? savePayload,
        string? sourcePath)
    {
        var menu = new System.Windows.Controls.ContextMenu();

        var openItem = new System.Windows.Controls.MenuItem { Header = OpenOriginalHeader };
        openItem.Click += (_, _) => TryOpenExternal(originalUrl, sourcePath);
        // Disabled for data URIs, whose only target would be the inline data string itself.
        openItem.IsEnabled = !originalUrl.StartsWith("data:", StringComparison.OrdinalIgnoreCase);
        menu.Items.Add(openItem);

        var copyItem = new System.Windows.Controls.MenuItem { Header = CopyUrlHeader };
        copyItem.Click += (_, _) => TryCopyToClipboard(originalUrl);
        menu.Items.Add(copyItem);

        var saveItem = new System.Windows.Controls.MenuItem { Header = SaveImageAsHeader };
        saveItem.Click += (_, _) => TrySaveAs(sourceProvider(), savePayload, sourcePath);
        menu.Items.Add(saveItem);

        return menu;
    }

    private static void TryOpenExternal(string originalUrl, string? sourcePath)
    {
        // A resolved local path takes precedence over the URL text, so local images open the file
        // itself.
        var target = sourcePath ?? originalUrl;
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = target, UseShellExecute = true }); }
        catch { }
    }

    private static void TryCopyToClipboard(string originalUrl)
    {
        try { System.Windows.Clipboard.SetText(originalUrl); }
        catch { }
    }

    private static void TrySaveAs(BitmapSource? source, byte[]? savePayload, string? sourcePath)
    {
        // The suggested name is the local file's name when one is known, otherwise image.png.
        var dialog = new Win32SaveFileDialog
        {
            Filter = "PNG Image (*.png)|*.png|JPEG Image (*.jpg;*.jpeg)|*.jpg;*.jpeg|All files (*.*)|*.*",
            DefaultExt = ".png",
            FileName = sourcePath is not null ? Path.GetFileName(sourcePath) : "image.png",
        };

        if (dialog.ShowDialog() != true)
            return;

        try
        {
            // Save prefers the original bytes: the decoded data-URI payload first, then a
            // byte-for-byte copy of the local file, and only then a re-encode of the displayed
            // bitmap.
            if (savePayload is not null)
            {
                File.WriteAllBytes(dialog.FileName, savePayload);
                return;
            }

            if (sourcePath is not null && File.Exists(sourcePath))
            {
                File.Copy(sourcePath, dialog.FileName, overwrite: true);
                return;
            }

            if (source is null)
                return;

            // Re-encoding picks JPEG only for a .jpg or .jpeg extension; every other extension,
            // including one typed under All files, gets PNG data.
            var ext = Path.GetExtension(dialog.FileName);
            BitmapEncoder encoder;
            if (string.Equals(ext, ".jpg", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".jpeg", StringComparison.OrdinalIgnoreCase))
            {
                encoder = new JpegBitmapEncoder();
            }
            else
            {
                encoder = new PngBitmapEncoder();
            }

            encoder.Frames.Add(BitmapFrame.Create(source));
            using var stream = File.Create(dialog.FileName);
            encoder.Save(stream);
        }
        catch (Exception)
        {
            // Saving is best-effort; the user explicitly picked the destination.
        }
    }

    /// <summary>
    /// Accepts only base64 data URIs: the part between "data:" and the first comma must contain
    /// "base64", so percent-encoded data URIs return false. Any decode or image error also returns
    /// false, with both outputs left null.
    /// </summary>
    private static bool TryDecodeDataUri(string url, out byte[]? bytes, out BitmapImage? bitmap)
    {
        bytes = null;
        bitmap = null;

        try
        {
            var commaIndex = url.IndexOf(',');
            if (commaIndex < 0)
                return false;

            var header = url.Substring("data:".Length, commaIndex - "data:".Length);
            if (!header.Contains("base64", StringComparison.OrdinalIgnoreCase))
                return false;

            var raw = url.Substring(commaIndex + 1);
            var data = Convert.FromBase64String(raw);
            using var ms = new MemoryStream(data);
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.StreamSource = ms;
            bi.EndInit();
            bi.Freeze();

            // The raw bytes are kept so Save can write them unchanged instead of re-encoding.
            bytes = data;
            bitmap = bi;
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Reads the whole file into memory first, so the bitmap keeps no file handle open; a missing
    /// file or any read or decode error returns false.
    /// </summary>
    private static bool TryLoadFromFile(string fullPath, out BitmapImage? bitmap)
    {
        bitmap = null;
        try
        {
            if (!File.Exists(fullPath))
                return false;

            var data = File.ReadAllBytes(fullPath);

            using var ms = new MemoryStream(data);
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.StreamSource = ms;
            bi.EndInit();
            bi.Freeze();
            bitmap = bi;
            return true;
        }
        catch
        {
            return false;
        }
    }
}
