/*
 * Backs a settings window. The injected panels are kept as a flat list and also grouped into nodes
 * for a navigation tree, and the first panel is selected at start. A handler registered on the
 * messenger sets a restart flag whenever a RestartExcelMessage arrives. The close command closes
 * the window and then, if that flag is set, asks the dialog service for a restart notice. Dispose
 * unregisters from the messenger and disposes each disposable panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Settings.Messages;

namespace Mimebex.XllExpress.Extensibility.Settings;

public class SettingsViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IDisposable
{
    private readonly IDialogService _dialogService;
    private readonly CommunityToolkit.Mvvm.Messaging.IMessenger _messenger;
    private readonly ILogger? _logger;

    private SettingsPanelBase? _selectedPanel;
    private bool _disposed;

    public SettingsPanelBase? SelectedPanel
    {
        get => _selectedPanel;
        set => SetProperty(ref _selectedPanel, value);
    }

    public ObservableCollection<SettingsPanelBase> Panels { get; }

    /// <summary>
    /// Panels grouped by their <see cref="SettingsPanelBase.Group"/> value, with the
    /// "General" group first and the "Experimental" group last, other groups ordered by name.
    /// Drives the categorized settings navigation tree. Each group node exposes its child
    /// panels sorted by <see cref="SettingsPanelBase.Order"/>.
    /// </summary>
    public ObservableCollection<SettingsGroupNode> Groups { get; }

    /// <summary>
    /// Rank used to order groups: "General" is 0, "Experimental" is 2, any other key is 1.
    /// BuildGroups breaks ties by ordinal name, so keys Experimental, Data, General, Advanced come
    /// out as General, Advanced, Data, Experimental.
    /// </summary>
    internal static int GetGroupRank(string key) => key switch
    {
        "General" => 0,
        "Experimental" => 2,
        _ => 1,
    };


    public RelayCommand<Window?> CloseCommand { get; }

    /// <summary>Set when a settings change requires restarting Excel.</summary>
    protected bool IsRestartNeeded { get; set; }

    public SettingsViewModel(
        CommunityToolkit.Mvvm.Messaging.IMessenger messenger,
        IDialogService dialogService,
        IEnumerable<SettingsPanelBase> panels,
        ILogger? logger = null)
    {
        _dialogService = dialogService;
        _messenger = messenger;
        _logger = logger;

        Panels = new ObservableCollection<SettingsPanelBase>(panels);
        Groups = BuildGroups(Panels);
        // Null when no panels were supplied.
        SelectedPanel = Panels.FirstOrDefault();

        CloseCommand = new RelayCommand<Window?>(OnClose);

        // Register to receive restart messages
        _messenger.Register<RestartExcelMessage>(this, (r, m) => IsRestartNeeded = true);
    }

    private static ObservableCollection<SettingsGroupNode> BuildGroups(IEnumerable<SettingsPanelBase> panels)
    {
        // LINQ OrderBy is stable, so panels in one group with equal Order keep the order in which
        // they were injected.
        var grouped = panels
            .GroupBy(p => p.Group)
            .OrderBy(g => GetGroupRank(g.Key))
            .ThenBy(g => g.Key, StringComparer.Ordinal)
            .Select(g => new SettingsGroupNode(
                g.Key,
                g.OrderBy(p => p.Order).ToList()))
            .ToList();
        return new ObservableCollection<SettingsGroupNode>(grouped);
    }

    /// <summary>
    /// A null window does nothing. The restart notice comes only after the window has closed, and
    /// only if a restart message arrived since construction.
    /// </summary>
    protected virtual void OnClose(Window? window)
    {
        if (window is null)
            return;

        window.Close();

        if (IsRestartNeeded)
            ShowRestartMessage();
    }

    protected virtual void ShowRestartMessage()
    {
        var parameters = new DialogParameters
        {
            { "Title", "Settings" },
            { "Message", "Please restart Excel to apply new settings" }
        };
        _dialogService.ShowDialog("MessageDialog", parameters, DialogCallback.Empty);
    }

    public void Dispose()
    {
        // Repeated calls are no-ops.
        if (_disposed)
            return;

        _disposed = true;
        // After this, restart messages no longer reach this object.
        _messenger.UnregisterAll(this);

        foreach (var panel in Panels)
        {
            if (panel is IDisposable disposable)
            {
                // A panel that throws is logged and skipped, so the remaining panels are still
                // disposed.
                try
                {
                    disposable.Dispose();
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Error disposing settings panel {PanelType}", panel.GetType().Name);
                }
            }
        }
        GC.SuppressFinalize(this);
    }
}
