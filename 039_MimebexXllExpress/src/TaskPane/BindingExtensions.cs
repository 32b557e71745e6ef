using System.Windows;
using System.Windows.Data;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>Binds a property to a path on the element's data context, fluently.</summary>
internal static class BindingExtensions
{
    /// <summary>
    /// Binds <paramref name="property"/> to <paramref name="path"/>; a null or blank path binds
    /// nothing, so optional paths (such as IsVisiblePath) can be passed as they are.
    /// </summary>
    public static T WithBinding<T>(this T element, DependencyProperty property, string? path,
        BindingMode mode = BindingMode.Default,
        UpdateSourceTrigger trigger = UpdateSourceTrigger.Default,
        IValueConverter? converter = null)
        where T : DependencyObject
    {
        if (!string.IsNullOrWhiteSpace(path))
        {
            BindingOperations.SetBinding(element, property,
                new Binding(path) { Mode = mode, UpdateSourceTrigger = trigger, Converter = converter });
        }

        return element;
    }
}
