/*
 * Builds WPF toolbars and ribbons for task panes from a list of item descriptions, binding each
 * control to property paths on the given data context. CreateToolBar splits the items at the first
 * spacer into a leading and a trailing Actipro toolbar and takes out the first search box. It then
 * docks these in a bordered DockPanel so the search box, or else the leading bar, fills the width
 * left over. CreateRibbon instead puts every item into one ribbon group on a single tab, turning
 * search boxes into a text box plus a clear button. Both paths turn items into controls through
 * CreateControl and bind visibility through the shared BooleanToVisibility converter.
 */
using ActiproSoftware.Windows.Controls.Bars;
using ActiproSoftware.Windows.Themes;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Ribbon;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Automation;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace Mimebex.XllExpress.TaskPane;

internal static class PaneToolBarFactory {

    /// <summary>
    /// Requested width of each filter text box that AddBandSearch places in a ribbon group.
    /// </summary>
    internal const double BandSearchWidth = 200;

    /// <summary>
    /// Returns null for a null or empty list, and also when nothing remains after removing the
    /// spacer split and the search box. Example: [A, Spacer, B, Search] gives leading [A], trailing
    /// [B] and the search box, laid out as A on the left, B on the right and search filling the
    /// middle.
    /// </summary>
    public static FrameworkElement? CreateToolBar(string key, IReadOnlyList<PaneToolBarItem> items, object? dataContext) {
        if (items is null || items.Count <= 0) {
            return null;
        }
        var searchBox = items.OfType<PaneToolBarSearchBox>().FirstOrDefault();
        var spacerIndex = IndexOfSpacer(items);

        // With no spacer, every item is leading and the trailing list is empty; with a spacer, the
        // spacer itself falls in neither list.
        var leadingItems = spacerIndex < 0 ? items : items.Take(spacerIndex).ToList();
        IReadOnlyList<PaneToolBarItem> trailingItems = spacerIndex < 0 ? [] : items.Skip(spacerIndex + 1).ToList();

        // Only the first search box is removed, by reference; any later search box stays in the
        // lists but CreateControl maps it to null, so it yields no control.
        leadingItems = Without(leadingItems, searchBox);
        trailingItems = Without(trailingItems, searchBox);

        if (searchBox is null && leadingItems.Count == 0 && trailingItems.Count == 0) {
            return null;
        }

        var bar = new DockPanel { LastChildFill = true };
        // The trailing bar is added first because DockPanel lays out children in order, so it
        // claims the right edge before the last child fills what is left.
        if (trailingItems.Count > 0) {
            var trailingBar = CreateBar($"{key}TrailingToolBar", trailingItems, dataContext);
            DockPanel.SetDock(trailingBar, Dock.Right);
            bar.Children.Add(trailingBar);
        }
        if (searchBox is not null) {
            if (leadingItems.Count > 0) {
                var leadingBar = CreateBar($"{key}ToolBar", leadingItems, dataContext);
                DockPanel.SetDock(leadingBar, Dock.Left);
                bar.Children.Add(leadingBar);
            }
            bar.Children.Add(CreateSearchBox(key, searchBox, dataContext));
        }
        else {
            // Without a search box, the leading bar is the last child and fills the remaining
            // width; it is created even when leadingItems is empty so the trailing bar still sits
            // at the right.
            bar.Children.Add(CreateBar($"{key}ToolBar", leadingItems, dataContext));
        }
        var border = new Border {
            Child = bar,
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // Resource references rather than fixed brushes let the border follow theme changes.
        border.SetResourceReference(Border.BackgroundProperty, AssetResourceKeys.ContainerBackgroundLowestBrushKey);
        border.SetResourceReference(Border.BorderBrushProperty, AssetResourceKeys.ContainerBorderLowBrushKey);
        return border;
    }

    /// <summary>
    /// A null item list gives a ribbon whose group is empty, and spacers are dropped because
    /// CreateControl returns null for them. The status text, when a path is given, sits on the tab
    /// row rather than in the group.
    /// </summary>
    public static Ribbon CreateRibbon(string key, string title, IReadOnlyList<PaneToolBarItem> items, object? dataContext, string? statusPath = null) {
        var band = new RibbonGroup {
            Key = $"{key}Group",
            Label = title,
            SeparatorBrush = Brushes.Transparent
        };
        foreach (var item in items ?? []) {
            if (item is PaneToolBarSearchBox search) {
                AddBandSearch(band, search);
            }
            else if (CreateControl(item) is UIElement control) {
                // The automation id falls back to the item key when no explicit id is set.
                AutomationProperties.SetAutomationId(control, item.AutomationId ?? item.Key);
                band.Items.Add(control);
                control.WithBinding(UIElement.VisibilityProperty, item.IsVisiblePath, converter: BooleanToVisibility);
            }
        }
        var tab = new RibbonTabItem {
            Key = key,
            Label = title
        };
        AutomationProperties.SetAutomationId(tab, $"{key}RibbonTab");
        tab.Items.Add(band);

        var ribbon = new ToolRibbon {
            DataContext = dataContext,
            LayoutMode = RibbonLayoutMode.Classic,
            UserInterfaceDensity = UserInterfaceDensity.Compact,
            IsApplicationButtonVisible = false,
            IsOptionsButtonVisible = false,
            QuickAccessToolBarMode = RibbonQuickAccessToolBarMode.Hidden,
            CanChangeLayoutMode = false,
            IsMinimizable = false,
            IsCollapsible = false,
            CornerRadius = new CornerRadius(0),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        AutomationProperties.SetAutomationId(ribbon, $"{key}Ribbon");
        ribbon.SetResourceReference(Control.BackgroundProperty, AssetResourceKeys.ContainerBackgroundLowestBrushKey);
        ribbon.SetResourceReference(Control.BorderBrushProperty, AssetResourceKeys.ContainerBorderLowBrushKey);
        if (!string.IsNullOrWhiteSpace(statusPath)) {
            ribbon.TabRowToolBarContent = CreateStatus(key, statusPath);
        }
        ribbon.Items.Add(tab);
        // Band must be set before the ribbon loads so its Loaded handler can check whether the
        // group holds only separators.
        ribbon.Band = band;
        return ribbon;
    }

    /// <summary>
    /// Adds the filter box to a ribbon band: the <see cref="BarTextBox"/> plus a
    /// <see cref="Material.Icons.MaterialIconKind.Close"/> button beside it, whose <see cref="ButtonBase.Click"/>
    /// clears the text. The button is shown only while the box is visible and has text.
    /// <para/>
    /// The filter <c>Text</c> updates source on every keystroke, which keeps the clear button's visibility in step
    /// and the filter responsive.
    /// </summary>
    private static void AddBandSearch(RibbonGroup group, PaneToolBarSearchBox search) {
        var automationId = search.AutomationId ?? search.Key;
        // An empty or null placeholder falls back to the fixed default text.
        var placeholder = string.IsNullOrEmpty(search.PlaceholderText) ? "Search…" : search.PlaceholderText;
        // Label is what Classic layout renders in the control box (PlaceholderText is only KeyTip text there).
        var box = new BarTextBox {
            Key = search.Key,
            Label = placeholder,
            PlaceholderText = placeholder,
            RequestedWidth = BandSearchWidth
        };
        AutomationProperties.SetAutomationId(box, automationId);
        // NullToEmpty shows a null source value as empty text instead of leaving the binding
        // without a value.
        box.WithBinding(TextBox.TextProperty, search.TextPath, BindingMode.TwoWay, UpdateSourceTrigger.PropertyChanged, NullToEmpty);

        // Escape clears the text; the PropertyChanged binding picks it up.
        box.PreviewKeyDown += (_, e) => {
            if (e.Key == Key.Escape && !string.IsNullOrEmpty(box.Text)) {
                box.Clear();
                e.Handled = true;
            }
        };

        // The placeholder is blanked while the box has text and restored as soon as the text
        // becomes empty.
        box.TextChanged += (_, _) => box.PlaceholderText = string.IsNullOrEmpty(box.Text) ? placeholder : string.Empty;

        var clearButton = new BarButton {
            Key = $"{search.Key}Clear",
            Label = "Clear search",
            ToolTip = "Clear search",
            SmallImageSource = PaneToolBarIcons.Get(Material.Icons.MaterialIconKind.Close),
            ToolBarItemVariantBehavior = ItemVariantBehavior.SmallIconsOnly
        };
        AutomationProperties.SetAutomationId(clearButton, $"{automationId}Clear");
        clearButton.Click += (_, _) => box.Clear();
        group.Items.Add(box);
        group.Items.Add(clearButton);
        box.WithBinding(UIElement.VisibilityProperty, search.IsVisiblePath, converter: BooleanToVisibility);

        // Both bindings use the box itself as source, so the clear button reacts to the box's
        // visibility and its text; the order must match the [Visibility, string] pattern the
        // converter expects.
        var clearVisibility = new MultiBinding { Converter = ClearButtonVisibility };
        clearVisibility.Bindings.Add(new Binding(nameof(UIElement.Visibility)) { Source = box });
        clearVisibility.Bindings.Add(new Binding(nameof(TextBox.Text)) { Source = box });
        BindingOperations.SetBinding(clearButton, UIElement.VisibilityProperty, clearVisibility);
    }

    /// <summary>
    /// Status text anchored to the right edge of the ribbon's tab row. Hidden while the path is empty or null.
    /// </summary>
    private static TextBlock CreateStatus(string key, string statusPath) {
        var status = new TextBlock {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        status.SetResourceReference(TextBlock.ForegroundProperty, AssetResourceKeys.ContainerForegroundLowNormalBrushKey);
        AutomationProperties.SetAutomationId(status, $"{key}Status");
        status.WithBinding(TextBlock.TextProperty, statusPath);
        // The same path drives the text and the visibility, so an empty or null value collapses
        // the block instead of leaving an empty margin.
        status.WithBinding(UIElement.VisibilityProperty, statusPath, converter: EmptyToCollapsed);
        return status;
    }

    /// <summary>
    /// Converter instances hold no state, so one of each is shared by every control the factory
    /// builds.
    /// </summary>
    private static readonly ClearButtonVisibilityConverter ClearButtonVisibility = new();
    private static readonly EmptyToCollapsedConverter EmptyToCollapsed = new();
    private static readonly NullToEmptyConverter NullToEmpty = new();
    private static readonly BooleanToVisibilityConverter BooleanToVisibility = new();

    /// <summary>
    /// Ribbon that collapses the template's <c>expandedShadow</c> part while its <see cref="Band"/> holds
    /// nothing but separators.
    /// </summary>
    private sealed class ToolRibbon : Ribbon {

        public ToolRibbon() {
            // Points the derived type at the style keyed by the Ribbon type, so it looks like a
            // plain Ribbon.
            SetResourceReference(StyleProperty, typeof(Ribbon));
            Loaded += (_, _) => HideEmptyBand();
        }

        public RibbonGroup? Band { get; set; }

        /// <summary>
        /// The expandedShadow part exists only once a template is applied, so hiding is retried
        /// here when the template is reapplied after the ribbon has loaded; the Loaded handler
        /// covers the first application.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            if (IsLoaded) {
                HideEmptyBand();
            }
        }

        private void HideEmptyBand() {
            if (Band is not null && IsEmpty(Band) && GetTemplateChild("expandedShadow") is UIElement shadow) {
                shadow.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// An empty group also counts as empty, since All is true for no items.
        /// </summary>
        private static bool IsEmpty(RibbonGroup group) =>
            group.Items.Cast<object?>().All(item => item is BarSeparator);
    }

    /// <summary>
    /// The clear glyph needs the typed text: shown only while the box <i>is</i> visible and has text.
    /// </summary>
    private sealed class ClearButtonVisibilityConverter : System.Windows.Data.IMultiValueConverter {

        /// <summary>
        /// Anything other than exactly a Visibility followed by a string collapses the button, for
        /// example while a binding has no value yet. [Visible, "ab"] gives Visible; [Visible, ""]
        /// or [Collapsed, "ab"] gives Collapsed.
        /// </summary>
        public object Convert(object?[]? values, System.Type targetType, object? parameter, CultureInfo culture) =>
            values is [Visibility visible, string text] && visible == Visibility.Visible && text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

        public object?[] ConvertBack(object? value, System.Type[] targetTypes, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    private sealed class EmptyToCollapsedConverter : System.Windows.Data.IValueConverter {

        /// <summary>
        /// Null, empty and non-string values all collapse.
        /// </summary>
        public object Convert(object? value, System.Type targetType, object? parameter, CultureInfo culture) =>
            string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object? value, System.Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    private sealed class NullToEmptyConverter : System.Windows.Data.IValueConverter {

        /// <summary>
        /// Null maps to an empty string in both directions, so null is written back to the source
        /// as an empty string.
        /// </summary>
        public object Convert(object? value, System.Type targetType, object? parameter, CultureInfo culture) => value ?? string.Empty;

        public object ConvertBack(object? value, System.Type targetType, object? parameter, CultureInfo culture) => value ?? string.Empty;
    }

    /// <summary>
    /// Returns the index of the first spacer, or -1 when there is none.
    /// </summary>
    private static int IndexOfSpacer(IReadOnlyList<PaneToolBarItem> items) {
        for (var i = 0; i < items.Count; i++) {
            if (items[i] is PaneToolBarSpacer) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Items are compared by reference; a null exclusion returns the same list unchanged.
    /// </summary>
    private static IReadOnlyList<PaneToolBarItem> Without(IReadOnlyList<PaneToolBarItem> items, PaneToolBarItem? excluded) =>
        excluded is null ? items : items.Where(i => !ReferenceEquals(i, excluded)).ToList();

    private static PaneSearchBox CreateSearchBox(string key, PaneToolBarSearchBox search, object? dataContext) {
        var box = new PaneSearchBox {
            DataContext = dataContext,
            MinWidth = search.MinWidth,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The placeholder is overridden only when one is given, so PaneSearchBox otherwise keeps
        // its own.
        if (!string.IsNullOrEmpty(search.PlaceholderText)) {
            box.PlaceholderText = search.PlaceholderText;
        }
        // The item's id goes through the box's SetAutomationId, while the box element itself gets
        // the id "{key}Search".
        box.SetAutomationId(search.AutomationId ?? search.Key);
        AutomationProperties.SetAutomationId(box, $"{key}Search");
        box.WithBinding(PaneSearchBox.SearchTextProperty, search.TextPath, mode: BindingMode.TwoWay, UpdateSourceTrigger.PropertyChanged);
        box.WithBinding(UIElement.VisibilityProperty, search.IsVisiblePath, converter: BooleanToVisibility);
        return box;
    }

    /// <summary>
    /// Items that yield no control are skipped; each control gets the item's automation id, falling
    /// back to its key, and a visibility binding.
    /// </summary>
    private static StandaloneToolBar CreateBar(string key, IEnumerable<PaneToolBarItem> items, object? dataContext) {
        var bar = new StandaloneToolBar { DataContext = dataContext, BorderThickness = new Thickness(0), Background = Brushes.Transparent, VerticalAlignment = VerticalAlignment.Center };
        AutomationProperties.SetAutomationId(bar, key);
        foreach (var item in items) {
            var control = CreateControl(item);
            if (control is not null) {
                if (control is DependencyObject dependencyObject) {
                    AutomationProperties.SetAutomationId(dependencyObject, item.AutomationId ?? item.Key);
                }
                bar.Items.Add(control);
                if (control is UIElement element) {
                    element.WithBinding(UIElement.VisibilityProperty, item.IsVisiblePath, converter: BooleanToVisibility);
                }
            }
        }
        return bar;
    }

    /// <summary>
    /// Spacers, search boxes and unknown item types produce no control, so callers must handle
    /// null.
    /// </summary>
    private static object? CreateControl(PaneToolBarItem item) => item switch {
        PaneToolBarButton button => CreateButton(button),
        PaneToolBarToggle toggle => CreateToggle(toggle),
        PaneToolBarComboBox combo => CreateComboBox(combo),
        PaneToolBarSeparator => new BarSeparator(),
        PaneToolBarSpacer => null,
        PaneToolBarSearchBox => null, // Only meaningful as the toolbar's search box.
        _ => null
    };

    /// <summary>
    /// The tooltip falls back to the label, and the same icon serves both image sizes.
    /// </summary>
    private static BarButton CreateButton(PaneToolBarButton button) {
        var control = new BarButton {
            Key = button.Key,
            Label = button.Label,
            ToolTip = button.ToolTip ?? button.Label,
            SmallImageSource = button.Icon,
            LargeImageSource = button.Icon,
            ToolBarItemVariantBehavior = Variant(button.IsLabelVisible)
        }.WithBinding(ButtonBase.CommandProperty, button.CommandPath);
        return control;
    }

    private static BarToggleButton CreateToggle(PaneToolBarToggle toggle) {
        var control = new BarToggleButton { Key = toggle.Key, Label = toggle.Label, ToolTip = toggle.ToolTip ?? toggle.Label, SmallImageSource = toggle.Icon, LargeImageSource = toggle.Icon, ToolBarItemVariantBehavior = Variant(toggle.IsLabelVisible) }
            .WithBinding(ButtonBase.CommandProperty, toggle.CommandPath);
        // Without a command, IsChecked binds two-way so clicking writes the new state to the
        // source. With a command, it binds one-way so the source alone decides the checked state.
        var mode = string.IsNullOrWhiteSpace(toggle.CommandPath) ? BindingMode.TwoWay : BindingMode.OneWay;
        control.WithBinding(BarToggleButton.IsCheckedProperty, toggle.IsCheckedPath, mode: mode);
        return control;
    }

    /// <summary>
    /// A visible label gives the always-large variant; otherwise the item shows only a small icon.
    /// </summary>
    private static ItemVariantBehavior Variant(bool isLabelVisible) =>
        isLabelVisible ? ItemVariantBehavior.AlwaysLarge : ItemVariantBehavior.SmallIconsOnly;

    private static BarComboBox CreateComboBox(PaneToolBarComboBox combo) {
        var control = new BarComboBox {
            Key = combo.Key,
            Label = combo.Label,
            ToolTip = combo.ToolTip ?? combo.Label,
            IsEditable = false,
            CornerRadius = new CornerRadius(0),
            ToolBarItemVariantBehavior = Variant(combo.IsLabelVisible)
        };
        // RequestedWidth is set only when given, otherwise the control keeps its default.
        if (combo.RequestedWidth is { } width) {
            control.RequestedWidth = width;
        }
        control.WithBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, combo.ItemsSourcePath);
        // SelectedItem binds two-way so a choice in the list updates the source, while ItemsSource
        // keeps the default mode.
        control.WithBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, combo.SelectedItemPath, mode: BindingMode.TwoWay);
        return control;
    }
}
