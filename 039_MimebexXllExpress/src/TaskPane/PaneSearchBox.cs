/*
 * A WPF search box that layers a placeholder text block over a text box in a one-cell grid. Both
 * the text box and the placeholder bind to this control's own SearchText, so typing, Escape or an
 * outside SearchText change update them together. While SearchText is null or empty the
 * placeholder shows; otherwise it collapses.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// A pane tool bar's search box: a text box whose text is <see cref="SearchText"/>, showing
/// <see cref="PlaceholderText"/> while empty; Escape clears it.
/// </summary>
public class PaneSearchBox : UserControl
{
    /// <summary>
    /// Two-way by default, so a binding on SearchText that gives no Mode also writes the typed text
    /// back to its source. Starts as an empty string.
    /// </summary>
    public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
        nameof(SearchText), typeof(string), typeof(PaneSearchBox),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(PaneSearchBox), new FrameworkPropertyMetadata("Search…"));

    private readonly TextBox _textBox;

    public PaneSearchBox()
    {
        _textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        // Source = this binds to the control's own property, whatever DataContext it inherits.
        // PropertyChanged pushes every keystroke to SearchText rather than waiting for focus loss.
        _textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(SearchText))
        {
            Source = this,
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
        });
        _textBox.PreviewKeyDown += (_, e) =>
        {
            // Escape on an empty box is left unhandled, so the key keeps routing to other
            // handlers.
            if (e.Key == Key.Escape && !string.IsNullOrEmpty(_textBox.Text))
            {
                // Clearing sets Text to empty, which resets SearchText through the binding and
                // brings the placeholder back.
                _textBox.Clear();
                e.Handled = true;
            }
        };

        // The placeholder lies under the box's text and shows only while there is none.
        var placeholder = new TextBlock
        {
            Margin = new Thickness(4, 0, 4, 0),
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false,
            Foreground = SystemColors.GrayTextBrush,
        };
        placeholder.SetBinding(TextBlock.TextProperty, new Binding(nameof(PlaceholderText)) { Source = this });
        // Visibility follows SearchText itself, not the text box, so text set from outside also
        // hides the placeholder.
        placeholder.SetBinding(VisibilityProperty, new Binding(nameof(SearchText))
        {
            Source = this,
            Converter = new EmptyToVisible(),
        });

        var layout = new Grid();
        layout.Children.Add(_textBox);
        // Added after the text box, so it draws on top; IsHitTestVisible = false lets clicks fall
        // through to the box.
        layout.Children.Add(placeholder);
        Content = layout;
    }

    public string SearchText
    {
        get => (string)GetValue(SearchTextProperty);
        set => SetValue(SearchTextProperty, value);
    }

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    /// <summary>Names the text box itself for UI automation.</summary>
    public void SetAutomationId(string automationId) => AutomationProperties.SetAutomationId(_textBox, automationId);

    /// <summary>
    /// Null or empty gives Visible, anything else Collapsed. ConvertBack is unsupported, so the
    /// converter only serves one-way bindings.
    /// </summary>
    private sealed class EmptyToVisible : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
            string.IsNullOrEmpty(value as string) ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
