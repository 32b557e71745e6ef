using System.Drawing.Imaging;
using System.Windows.Forms;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Interop;

/// <summary>
/// Reads the current system clipboard image and returns it as a PNG-encoded byte array.
/// Marshals the call onto an STA thread if the calling thread is not STA.
/// </summary>
public sealed class WinFormsClipboardImageReader : IClipboardImageReader
{
    /// <inheritdoc />
    public byte[]? GetImageAsPng()
    {
        // The Windows Forms clipboard needs an STA thread, so calls from MTA threads are run on a
        // dedicated STA thread.
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
        {
            byte[]? result = null;
            var thread = new Thread(() => result = ReadClipboardImage());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The caller blocks until the read finishes, and Join makes the worker's assignment to
            // result visible here.
            thread.Join();
            return result;
        }

        return ReadClipboardImage();
    }

    private static byte[]? ReadClipboardImage()
    {
        if (!Clipboard.ContainsImage())
        {
            return null;
        }

        using var image = Clipboard.GetImage();
        // The clipboard can change between the two calls, so a null image is still possible.
        if (image is null)
        {
            return null;
        }

        using var stream = new MemoryStream();
        image.Save(stream, ImageFormat.Png);
        return stream.ToArray();
    }
}
