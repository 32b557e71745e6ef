namespace Mimebex.Excel.Core;

/// <summary>Reads the image on the system clipboard.</summary>
public interface IClipboardImageReader
{
    /// <summary>The clipboard's image as PNG bytes, or <see langword="null"/> when it holds none.</summary>
    byte[]? GetImageAsPng();
}
