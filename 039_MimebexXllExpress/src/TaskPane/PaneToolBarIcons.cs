/*
 * Supplies cached, frozen WPF images of Material icon glyphs, all drawn with one fixed brush. Get
 * builds each kind once through Build and reuses it from a thread-safe dictionary. A kind whose
 * path data fails to parse yields null, and that null is cached like any other result.
 */
using Material.Icons;
using Material.Icons.WPF;
using System;
using System.Windows.Media;
using System.Collections.Concurrent;

namespace Mimebex.XllExpress.TaskPane;

public static class PaneToolBarIcons {

    private static readonly Brush DefaultBrush;

    static PaneToolBarIcons() {
        DefaultBrush = new SolidColorBrush(Color.FromRgb(0x3B, 0x3B, 0x3B));
        DefaultBrush.Freeze();
    }

    private static readonly ConcurrentDictionary<MaterialIconKind, ImageSource> Cache = [];

    public static ImageSource Get(MaterialIconKind kind) =>
        Cache.GetOrAdd(kind, Build);

    private static ImageSource? Build(MaterialIconKind kind) {
        Geometry geometry;
        try {
            geometry = Geometry.Parse(MaterialIconDataProvider.GetData(kind));
        }
        catch (Exception) {
            return null; // Missing path data degrades to icon-less controls rather than breaking the toolbar.
        }

        // Freezing the brush and the image lets one cached instance be shared across controls and
        // threads.
        var drawing = new DrawingImage(new GeometryDrawing(DefaultBrush, null, geometry));
        drawing.Freeze();
        return drawing;
    }
}
