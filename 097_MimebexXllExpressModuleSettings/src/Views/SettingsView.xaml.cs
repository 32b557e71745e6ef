using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Mimebex.XllExpress.Extensibility.Settings;

namespace Mimebex.XllExpress.Module.Settings.Views;

public partial class SettingsView : Window
{
    public SettingsView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// This throws if DataContext holds anything other than a SettingsViewModel.
    /// </summary>
    public SettingsViewModel ViewModel => (SettingsViewModel)DataContext;

    internal void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (e.NewValue is SettingsPanelBase panel)
        {
            ViewModel.SelectedPanel = panel;
        }
    }

    /// <summary>
    /// Merges each panel's Views/{Name}Resources.xaml into the content host the first time a
    /// view-model is assigned. A missing or malformed resource dictionary is traced and never
    /// crashes the dialog.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // This also fires when DataContext is cleared after the dialog closes. Null and other
        // values are ignored.
        if (e.NewValue is not SettingsViewModel vm)
        {
            return;
        }

        // Run once.
        DataContextChanged -= OnDataContextChanged;

        // Panel types with the same name in one assembly map to the same URI, so their dictionary
        // is merged only once.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var panel in vm.Panels)
        {
            var resourceUri = ResolveResourceUri(panel.GetType());
            if (seen.Add(resourceUri))
            {
                TryMergeResource(resourceUri);
            }
        }
    }

    /// <summary>
    /// Maps a panel view-model type to its sibling resource-dictionary URI by stripping the
    /// "ViewModel" suffix from the CLR type name and appending "Resources.xaml".
    /// </summary>
    private static string ResolveResourceUri(Type vmType)
    {
        var assemblyName = vmType.Assembly.GetName().Name;
        var viewName = vmType.Name.EndsWith("ViewModel", StringComparison.Ordinal)
            ? vmType.Name[..^"ViewModel".Length]
            : vmType.Name;
        return $"pack://application:,,,/{assemblyName};component/Views/{viewName}Resources.xaml";
    }

    private void TryMergeResource(string uri)
    {
        try
        {
            var dict = new ResourceDictionary { Source = new Uri(uri, UriKind.Absolute) };
            // The dictionary is scoped to the content host, not the whole window.
            ContentHost.Resources.MergedDictionaries.Add(dict);
        }
        catch (Exception ex)
        {
            // Only this panel's styling is lost; the remaining dictionaries are still merged.
            Trace.TraceWarning("SettingsView: failed to merge resource '{0}': {1}", uri, ex.Message);
        }
    }
}
