// Stand-in for WpfMath: the FormulaControl the Markdown viewer (047) builds for $...$ and $$...$$ math.
// It does not typeset TeX; it shows the formula source as plain text at the given scale (font size).
using System.Windows;
using System.Windows.Controls;

namespace WpfMath.Controls;

/// <summary>Shows <see cref="Formula"/> as text, <see cref="Scale"/> being the font size.</summary>
public class FormulaControl : ContentControl
{
    public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register(
        nameof(Formula), typeof(string), typeof(FormulaControl),
        new PropertyMetadata(string.Empty, (d, e) => ((FormulaControl)d)._text.Text = (string?)e.NewValue ?? string.Empty));

    public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
        nameof(Scale), typeof(double), typeof(FormulaControl),
        new PropertyMetadata(20d, (d, e) => ((FormulaControl)d)._text.FontSize = (double)e.NewValue));

    private readonly TextBlock _text = new() { FontSize = 20d, FontStyle = FontStyles.Italic };

    public FormulaControl() => Content = _text;

    public string Formula
    {
        get => (string)GetValue(FormulaProperty);
        set => SetValue(FormulaProperty, value);
    }

    public double Scale
    {
        get => (double)GetValue(ScaleProperty);
        set => SetValue(ScaleProperty, value);
    }
}
