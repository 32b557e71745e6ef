using System;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Extensibility.Settings;
using Mimebex.XllExpress.Module.Settings.Contracts;
using Mimebex.XllExpress.Module.Settings.Contracts.Messages;
using Mimebex.XllExpress.Module.Settings.Views;

namespace Mimebex.XllExpress.Module.Settings;

[AppModule(Id = "Mimebex.XllExpress.Settings", Name = "Settings", LoadOrder = 30)]
public class SettingsModule : ExcelModuleBase {
  // -----------------------------------------------------------------------
  // State
  // -----------------------------------------------------------------------
  private ISettingsConfiguration _config;

  // =========================================================================
  // Constructor
  // =========================================================================

  public SettingsModule(IAddinContext context) : base(context) {
  }

  public override ModuleDescriptor Describe() {
    return new ModuleDescriptor {
      Description = "Settings ribbon group, button, and dialog host."
    };
  }

  // --- DI -----------------------------------------------------------------

  public override void ConfigureServices(IServiceCollection services) {
    // The panel collection is built at resolution time, so panels registered
    // by other modules are picked up each time the view-model is created.
    services.AddTransient<SettingsViewModel>(sp => {
      var builder = sp.GetRequiredService<SettingsPanelBuilder>();
      builder.SetLogger(sp.GetService<ILogger<SettingsPanelBuilder>>());
      var panels = builder.CreatePanels(sp).OfType<SettingsPanelBase>().ToList();   // drop entries that are not SettingsPanelBase
      return new SettingsViewModel(
        sp.GetRequiredService<IMessenger>(),
        sp.GetRequiredService<IDialogService>(),
        panels,
        sp.GetService<ILogger<SettingsViewModel>>());
    });
  }

  // --- Ribbon (configure pass) -------------------------------------------

  public override void Configure(IExcelKernelBuilder builder) {
    // Services may be null or lack the registration; a null _config here also makes every later
    // OpenSettings call return early, so the dialog can never open.
    _config = base.Services?.GetService<ISettingsConfiguration>();
    if (_config == null) {
      // Settings disabled or not wired up. Nothing to contribute.
      Logger.LogWarning("{Module}: ISettingsConfiguration not registered in DI — skipping ribbon contribution. The Settings group and button will not appear.", nameof(SettingsModule));
      return;
    }

    var group = new RibbonGroup("SettingsGroup", "Settings");
    // The group goes at the end of whatever tab the configuration names. The button below finds it
    // by the "SettingsGroup" id, so both ids must stay the same.
    builder.Ribbon.AddGroupToTab(_config.TabId, group, RibbonPosition.AtEnd);

    var button = new RibbonButton("SettingsButton", "Settings") {
      Size = "large",
      ImageMso = "CurrentViewSettings",
      Keytip = "S",
      OnAction = "OnAction"
    };
    builder.Ribbon.AddButtonToGroup("SettingsGroup", button, RibbonPosition.AtEnd);
  }

  // --- Lifecycle ---------------------------------------------------------

  public override void OnInitialized(IServiceProvider serviceProvider) {
    // Ribbon button click — route to dialog opener.
    Messenger.Register<RibbonOnActionMessage>(this, (_, msg) => {
      // This must match the button id set in Configure. Actions from other ribbon controls arrive
      // here too and are ignored.
      if (msg.ControlId == "SettingsButton") OpenSettings();
    });

    // Programmatic open from other modules.
    Messenger.Register<OpenSettingsMessage>(this, (_, msg) => OpenSettings(msg.PreselectPanelType));
  }

  public override void OnShutdown() {
    // This removes both handlers, so neither a button click nor an OpenSettingsMessage can open
    // the dialog after shutdown.
    Messenger.UnregisterAll(this);
  }

  // -----------------------------------------------------------------------
  // Dialog lifecycle — create, configure, show, then dispose the view-model
  // and release the DataContext so neither outlives the dialog.
  // -----------------------------------------------------------------------
  private void OpenSettings(System.Type preselectPanelType = null) {
    // Another module can send OpenSettingsMessage even when Configure bailed out, so this guard is
    // needed beyond the ribbon path.
    if (_config == null || Services == null) {
      Logger.LogWarning("{Module}: cannot open Settings — module is not configured.", nameof(SettingsModule));
      return;
    }

    try {
      // The view-model is transient, so each open rebuilds the panel list and picks up panels
      // registered since the last open.
      var viewModel = Services.GetRequiredService<SettingsViewModel>();
      // The panel is selected before the view exists, so the content host shows it as soon as
      // DataContext is assigned.
      PreselectPanel(viewModel, preselectPanelType);
      var view = new SettingsView {
        DataContext = viewModel,
        Title  = _config.WindowTitle,
        Width  = _config.Width,
        Height = _config.Height
      };

      try {
        view.ShowDialog();
      } finally {
        // ShowDialog blocks until the window closes; release the view-model afterwards.
        viewModel.Dispose();
        view.DataContext = null;
      }
    }
    catch (Exception ex) {
      // Failures while resolving panels, building the view or showing it are reported here and not
      // passed back to the messenger sender.
      Logger.LogError(ex, "Failed to open Settings dialog");
      MessageBox.Show(
        $"Error opening settings: {ex.Message}",
        "Settings Error",
        MessageBoxButton.OK,
        MessageBoxImage.Error);
    }
  }

  /// <summary>
  /// Selects the panel whose CLR type matches <paramref name="preselectPanelType"/>
  /// in the VM. No-op when the type is null or no panel of that type is present.
  /// </summary>
  internal static void PreselectPanel(SettingsViewModel vm, Type preselectPanelType) {
    if (preselectPanelType == null) return;
    // The type must match exactly, so a subclass of the requested type is not selected. If several
    // panels share the type, the first one wins.
    var panel = vm.Panels.FirstOrDefault(p => p.GetType() == preselectPanelType);
    if (panel != null) vm.SelectedPanel = panel;
  }
}
