using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls;
using Mimebex.XllExpress.Extensibility.Builders;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// The tool-tab rail of a grouped pane: which side it runs along, and the monogram a tool without
/// an icon shows on its tab.
/// </summary>
internal static class PaneRail
{
    /// <summary>The rail runs along the edge the pane is docked to.</summary>
    public static Side SideFor(TaskPanePosition position) => position switch
    {
        TaskPanePosition.Left => Side.Left,
        TaskPanePosition.Top => Side.Top,
        TaskPanePosition.Bottom => Side.Bottom,
        _ => Side.Right,
    };

    /// <summary>
    /// The initials of the first two words of <paramref name="title"/> ("Unit Converter" gives
    /// "UC", "Functions" gives "F"), drawn as a frozen image; null for a blank title.
    /// </summary>
    public static ImageSource? Monogram(string? title)
    {
        var initials = string.Concat((title ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Take(2)
            .Select(word => char.ToUpperInvariant(word[0])));
        if (initials.Length == 0)
            return null;

        var text = new FormattedText(initials, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface("Segoe UI Semibold"), 12, Brushes.Black, 1.0);
        var drawing = new DrawingImage(new GeometryDrawing(
            new SolidColorBrush(Color.FromRgb(0x3B, 0x3B, 0x3B)), null, text.BuildGeometry(new Point())));
        drawing.Freeze();
        return drawing;
    }
}
