// Stand-in for Material.Icons.WPF: the MaterialIcon control, which draws one Material Design icon,
// taking the icon's path data from the served Material.Icons package.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Material.Icons.WPF;

/// <summary>Draws the Material Design icon named by <see cref="Kind"/>, filled with the foreground brush.</summary>
public class MaterialIcon : Control
{
    /// <summary>The icons are drawn on a 24 by 24 grid.</summary>
    private const double DesignSize = 24;

    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(MaterialIconKind), typeof(MaterialIcon),
        new FrameworkPropertyMetadata(default(MaterialIconKind), FrameworkPropertyMetadataOptions.AffectsRender,
            (d, _) => ((MaterialIcon)d)._geometry = null));

    private Geometry? _geometry;

    /// <summary>Which icon to draw.</summary>
    public MaterialIconKind Kind { get => (MaterialIconKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }

    /// <summary>The icon's outline, parsed once per kind.</summary>
    private Geometry IconGeometry => _geometry ??= Freeze(Geometry.Parse(MaterialIconDataProvider.GetData(Kind)));

    /// <summary>Without a size of its own the icon takes its design size, or less when less is offered.</summary>
    protected override Size MeasureOverride(Size constraint) =>
        new(Math.Min(DesignSize, constraint.Width), Math.Min(DesignSize, constraint.Height));

    /// <summary>Scales the 24-unit outline uniformly into the space given and centres it.</summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
        double side = Math.Min(ActualWidth, ActualHeight);
        if (side <= 0) return;
        double scale = side / DesignSize;
        drawingContext.PushTransform(new TranslateTransform((ActualWidth - side) / 2, (ActualHeight - side) / 2));
        drawingContext.PushTransform(new ScaleTransform(scale, scale));
        drawingContext.DrawGeometry(Foreground, null, IconGeometry);
        drawingContext.Pop();
        drawingContext.Pop();
    }

    private static Geometry Freeze(Geometry geometry)
    {
        geometry.Freeze();
        return geometry;
    }
}
