using System;
using System.Linq;

namespace Mimebex.XllExpress.Extensibility.Services;

/// <summary>
/// Provides image access for ribbon controls via the getImage callback.
/// </summary>
public interface IRibbonImageProvider
{
    /// <summary>
    /// Registers a lazy image factory for the specified image name.
    /// The factory is only invoked when the ribbon actually requests the image.
    /// </summary>
    /// <param name="imageName">The image identifier (filename from loc_Images/ directory)</param>
    /// <param name="imageFactory">Function that creates the image (e.g., () => Properties.Resources.Excel)</param>
    void SetImage( string imageName, Func<object?> imageFactory );

    /// <summary>
    /// Gets the image for the specified image name via the getImage callback.
    /// Returns null if not found or factory fails (which is fine - ribbon handles null).
    /// </summary>
    /// <param name="imageName">The image identifier</param>
    /// <returns>The image object (always IPictureDisp) or null if not found</returns>
    object? GetImage( string imageName );
}
