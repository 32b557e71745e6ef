using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Mimebex.XllExpress.Actipro;

/// <summary>
/// Shows an element only while its text is not empty.
/// </summary>
public sealed class TextToVisibility : IValueConverter
{
    /// <summary>
    /// It is stateless, so one instance can serve every binding.
    /// </summary>
    public static readonly TextToVisibility Instance = new();

    /// <summary>
    /// Null and values that are not strings count as empty, so they collapse.
    /// </summary>
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        => string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// It is one-way only.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// Collapses an element when the value is true, and shows it otherwise.
/// </summary>
public sealed class InverseBoolToVisibility : IValueConverter
{
    public static readonly InverseBoolToVisibility Instance = new();

    /// <summary>
    /// Only a boxed true collapses. Null and values that are not bools show.
    /// </summary>
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool collapsed && collapsed ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
