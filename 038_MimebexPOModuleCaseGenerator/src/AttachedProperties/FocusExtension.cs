using System;
using System.Windows;

namespace Mimebex.PO.Module.CaseGenerator.AttachedProperties;

/// <summary>
///     Provides an attached property IsFocused which can be used to give a UIElement the focus.
/// </summary>
public static class FocusExtension
{
    /// <summary>
    ///     Registers IsFocused as an attached property of type bool.
    /// </summary>
    public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused",
        typeof(bool?),
        typeof(FocusExtension),
        new FrameworkPropertyMetadata(IsFocusedChanged));

    /// <summary>
    ///     Gets the value of the attached property IsFocused given a target control.
    /// </summary>
    /// <param name="element">The target control.</param>
    /// <returns><c>true</c> if the control has focus; otherwise <c>false</c>.</returns>
    public static bool? GetIsFocused(DependencyObject element)
    {
        if (element is null)
            throw new ArgumentNullException(nameof(element));

        return (bool?)element.GetValue(IsFocusedProperty);
    }

    /// <summary>
    ///     Sets the value of the attached property IsFocused given a target control.
    /// </summary>
    /// <param name="element">The target control.</param>
    /// <param name="value"><c>true</c> to give the control focus; otherwise <c>false</c></param>
    public static void SetIsFocused(DependencyObject element, bool? value)
    {
        if (element is null)
            throw new ArgumentNullException(nameof(element));

        element.SetValue(IsFocusedProperty, value);
    }

    /// <summary>
    ///     IsFocusedProperty property changed handler.
    /// </summary>
    /// <param name="d">FrameworkElement that changed its IsFocused.</param>
    /// <param name="e">Event arguments.</param>
    private static void IsFocusedChanged(DependencyObject d,
                                         DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe)
            return;

        // The property is bool? with no default, so OldValue is null only on the first set.
        // Subscribing only then keeps handlers from stacking on later toggles.
        if (e.OldValue is null)
        {
            // GotFocus is a bubbling routed event, so focus landing on a child also sets this
            // element's property to true.
            fe.GotFocus += FrameworkElement_GotFocus;
            fe.LostFocus += FrameworkElement_LostFocus;
        }

        // Focus fails on a hidden element, so focusing waits until the element becomes visible.
        if (!fe.IsVisible)
            fe.IsVisibleChanged += fe_IsVisibleChanged;

        // Only true moves focus. False and null leave focus where it is. The GotFocus handler
        // setting true calls Focus again on an element that already has it.
        if (e.NewValue is bool bNewValue && bNewValue)
            fe.Focus(); // Don't care about false values.
    }


    /// <summary>
    ///     Focuses the element once it has become visible
    /// </summary>
    private static void fe_IsVisibleChanged(object          sender,
                                            DependencyPropertyChangedEventArgs e)
    {
        if (sender is not FrameworkElement fe)
            return;

        if (fe.IsVisible)
        {
            // Rechecked here because the value may have changed to false or null while the element
            // was hidden.
            var b = GetIsFocused(fe);
            if (b is { } val && val)
            {
                // Unsubscribe first, so later visibility changes don't pull focus back again.
                fe.IsVisibleChanged -= fe_IsVisibleChanged; // Important !
                fe.Focus();
            }
        }
    }

    /// <summary>
    ///     FrameworkElement GotFocus event handler
    /// </summary>
    private static void FrameworkElement_GotFocus(object          sender,
                                                  RoutedEventArgs e) =>
        ((FrameworkElement)sender).SetValue(IsFocusedProperty, true);

    /// <summary>
    ///     FrameworkElement LostFocus event handler
    /// </summary>
    private static void FrameworkElement_LostFocus(object          sender,
                                                   RoutedEventArgs e) =>
        ((FrameworkElement)sender).SetValue(IsFocusedProperty, false);
}
