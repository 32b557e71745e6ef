/*
 * Hosts a visual tree on a VisualTarget bound to the given HostVisual and lays out each root at
 * the fixed size passed in. Setting RootVisual swaps the target's root, reports the change through
 * RootChanged, then measures and arranges a UIElement root; Dispose runs once, clearing the root
 * before disposing the target.
 */
using System.Windows;
using System.Windows.Media;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>A PresentationSource backed by a VisualTarget that measures and arranges its root at a fixed size.</summary>
internal sealed class VisualTargetPresentationSource(HostVisual hostVisual, Size size) : PresentationSource, IDisposable
{
    readonly VisualTarget _visualTarget = new(hostVisual);
    bool _disposed;

    public override Visual RootVisual
    {
        get => _visualTarget.RootVisual;
        set
        {
            var old = _visualTarget.RootVisual;
            _visualTarget.RootVisual = value;
            RootChanged(old, value);
            if (value is UIElement e)
            {
                e.Measure(size);
                e.Arrange(new Rect(size));
            }
        }
    }

    public override bool IsDisposed => _disposed;

    protected override CompositionTarget GetCompositionTargetCore() => _visualTarget;

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Clearing through the setter makes RootChanged report the removal while the target still
        // exists; null is not a UIElement, so no layout runs.
        RootVisual = null!;
        _visualTarget.Dispose();
    }
}
