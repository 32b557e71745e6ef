using System.Diagnostics;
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
using Mimebex.XllExpress.Module.About.Contracts;
using Mimebex.XllExpress.Module.Settings.Contracts;
using Mimebex.XllExpress.Module.Updates.Contracts;

namespace Mimebex.XllExpress.Module.Updates;

/// <summary>
/// "Check for Updates" ribbon button. It asks the registered <see cref="IUpdateManifestSource"/> for
/// the latest version and offers its download page when it is newer than the running one; without a
/// source it opens the download page the host configures through <see cref="IUpdateConfiguration"/>.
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
        => new() { Description = "Check for Updates ribbon button — compares the manifest's latest version with the running one." };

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
            Supertip = "Check whether a newer version is available."
        };
        builder.Ribbon.AddButtonToGroup(SettingsIds.Groups.Settings, button,
            RibbonPosition.Before, SettingsIds.Controls.SettingsButton);
    }

    public override void OnInitialized(IServiceProvider serviceProvider)
    {
        Messenger.Register<RibbonOnActionMessage>(this, (_, msg) =>
        {
            // Not awaited; CheckForUpdatesAsync catches its own exceptions.
            if (msg.ControlId == CheckForUpdatesButtonId) _ = CheckForUpdatesAsync();
        });
    }

    public override void OnShutdown() => Messenger.UnregisterAll(this);

    private async Task CheckForUpdatesAsync()
    {
        if (_config is null) return;
        try
        {
            var source = Services?.GetService<IUpdateManifestSource>();
            if (source is null)
            {
                OpenDownloadPage(_config.DownloadPageUrl);
                return;
            }

            // newer stays null when the manifest gives no answer, the fetch fails or is cancelled,
            // or a version does not parse: the check could not be made.
            UpdateInfo? latest = null;
            bool? newer = null;
            try
            {
                latest = await source.GetLatestAsync();
                if (latest is not null)
                    newer = Version.Parse(latest.Version) > Version.Parse(Services.GetRequiredService<IAboutConfiguration>().Version);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "{Module}: the update check failed.", nameof(UpdatesModule));
            }

            if (newer is false)
                await ShowAsync(StandardDialogs.Message, "You have the latest version.");
            else if (newer is true)
            {
                if (await ShowAsync(StandardDialogs.Confirmation, $"Version {latest!.Version} is available. Open the download page?"))
                    OpenDownloadPage(latest.DownloadUrl ?? _config.DownloadPageUrl);
            }
            else if (await ShowAsync(StandardDialogs.Confirmation, "Could not check for updates. Open the download page?"))
                OpenDownloadPage(_config.DownloadPageUrl);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "{Module}: Check for Updates failed.", nameof(UpdatesModule));
        }
    }

    /// <summary>
    /// Shows one of the standard dialogs; true when the user answered OK.
    /// </summary>
    private async Task<bool> ShowAsync(string dialog, string message)
    {
        var parameters = new DialogParameters
        {
            { "Title", "Check for Updates" },
            { "Message", message }
        };
        var result = await DialogService.ShowDialogAsync(dialog, parameters);
        return result.Result == ButtonResult.OK;
    }

    private void OpenDownloadPage(string? url)
    {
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
