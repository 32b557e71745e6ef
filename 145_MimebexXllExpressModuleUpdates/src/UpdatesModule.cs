using System.Diagnostics;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Module.Settings.Contracts;
using Mimebex.XllExpress.Module.Updates.Contracts;

namespace Mimebex.XllExpress.Module.Updates;

/// <summary>
/// "Check for Updates" ribbon button that opens the download page the host configures through
/// <see cref="IUpdateConfiguration"/>.
/// </summary>
[AppModule(Id = "Mimebex.XllExpress.Updates", Name = "Updates", LoadOrder = 40)]
public class UpdatesModule : ExcelModuleBase
{
    public const string CheckForUpdatesButtonId = "CheckForUpdatesButton";

    /// <summary>
    /// Set in Configure; while null (no configuration registered) a click does nothing.
    /// </summary>
    private IUpdateConfiguration? _config;

    public UpdatesModule(IAddinContext context) : base(context) { }

    public override ModuleDescriptor Describe()
        => new() { Description = "Check for Updates ribbon button — opens the host-supplied download page." };

    public override void Configure(IExcelKernelBuilder builder)
    {
        _config = Services?.GetService<IUpdateConfiguration>();
        if (_config is null)
        {
            Logger.LogWarning(
                "{Module}: IUpdateConfiguration not registered in DI — skipping ribbon contribution. "
                + "The Check for Updates button will not appear.", nameof(UpdatesModule));
            return;
        }

        // Sits in the Settings group just before the Settings button. The group comes from the
        // Settings module; without it the ribbon builder skips the button.
        var button = new RibbonButton(CheckForUpdatesButtonId, "Check for Updates")
        {
            Size = "large",
            ImageMso = "Refresh",
            OnAction = "OnAction",
            Screentip = "Check for Updates",
            Supertip = "Open the download page for the latest version."
        };
        builder.Ribbon.AddButtonToGroup(SettingsIds.Groups.Settings, button,
            RibbonPosition.Before, SettingsIds.Controls.SettingsButton);
    }

    public override void OnInitialized(IServiceProvider serviceProvider)
    {
        Messenger.Register<RibbonOnActionMessage>(this, (_, msg) =>
        {
            if (msg.ControlId == CheckForUpdatesButtonId) OpenDownloadPage();
        });
    }

    public override void OnShutdown() => Messenger.UnregisterAll(this);

    private void OpenDownloadPage()
    {
        var url = _config?.DownloadPageUrl;
        if (string.IsNullOrWhiteSpace(url))
        {
            Logger.LogWarning("{Module}: no download page configured.", nameof(UpdatesModule));
            return;
        }

        try
        {
            OpenUrl(url);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to open URL {Url}", url);
        }
    }

    /// <summary>
    /// Hands the URL to the shell, which opens it in the default browser.
    /// </summary>
    protected virtual void OpenUrl(string url)
        => Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true })?.Dispose();
}
