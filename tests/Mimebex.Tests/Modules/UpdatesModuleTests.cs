/*
 * Tests the Updates module together with the Settings module on the same configured tab, since its
 * button is expected inside the settings group. Recording overrides OpenUrl so opened addresses
 * are collected instead of launched, and Manifest answers update checks from a function. Clicks
 * are sent as RibbonOnActionMessage on the host messenger. The tests check button placement and
 * which control ids the module reacts to. They also cover the three outcomes of an update check, a
 * missing or blank page address, and clicks after OnShutdown.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Module.About.Contracts;
using Mimebex.XllExpress.Module.Settings;
using Mimebex.XllExpress.Module.Settings.Contracts;
using Mimebex.XllExpress.Module.Updates;
using Mimebex.XllExpress.Module.Updates.Contracts;

namespace Mimebex.Tests.Modules;

public class UpdatesModuleTests
{
    /// <summary>Records the page instead of starting a browser.</summary>
    private sealed class Recording(IAddinContext context) : UpdatesModule(context)
    {
        public List<string> Opened { get; } = [];
        protected override void OpenUrl(string url) => Opened.Add(url);
    }

    /// <summary>Answers the update check from the given function.</summary>
    private sealed class Manifest(Func<UpdateInfo?> latest) : IUpdateManifestSource
    {
        public Task<UpdateInfo?> GetLatestAsync(CancellationToken ct = default) => Task.FromResult(latest());
    }

    /// <summary>
    /// module is assigned inside the factory lambda that ModuleHost.Start calls, so it is set by
    /// the time Start returns; more lets a test add services such as a dialog service or a manifest
    /// source.
    /// </summary>
    private static (ModuleHost Host, Recording Module) Start(string? downloadPage, Action<IServiceCollection>? more = null)
    {
        Recording module = null!;
        var host = ModuleHost.Start(s =>
        {
            s.AddSingleton<ISettingsConfiguration>(new SettingsConfiguration { TabId = "VelneBexTab" });
            if (downloadPage is not null) s.AddSingleton<IUpdateConfiguration>(new UpdateConfiguration { DownloadPageUrl = downloadPage });
            more?.Invoke(s);
        }, c => new SettingsModule(c), c => module = new Recording(c));
        return (host, module);
    }

    private static void Click(ModuleHost host, string id) => host.Messenger.Send(new RibbonOnActionMessage(id, null));

    [Fact]
    public void Button_SitsBeforeSettings_AndOpensTheConfiguredPage()
    {
        const string page = "https://product.example/go/update?v=1.15.0";
        var (host, module) = Start(page);

        var group = host.ApplyRibbon("VelneBexTab").Groups.Single(g => g.Id == SettingsIds.Groups.Settings);
        Assert.Equal(new[] { UpdatesModule.CheckForUpdatesButtonId, SettingsIds.Controls.SettingsButton }, group.Items.Select(i => i.Id));

        Click(host, "SignInButton"); // another module's control
        Assert.Empty(module.Opened);
        Click(host, UpdatesModule.CheckForUpdatesButtonId);
        Assert.Equal(new[] { page }, module.Opened);
    }

    [Fact]
    public void Click_OffersANewerRelease_SaysTheSameIsLatest_AndOffersThePageWhenTheCheckFails()
    {
        const string page = "https://product.example/go/update?v=1.15.0", release = "https://product.example/releases/9.9.9";
        // The Manifest lambda reads latest each time, so reassigning it between clicks changes
        // what the next check returns, and null makes the lambda throw to simulate a failed check.
        UpdateInfo? latest = new() { Version = "9.9.9", DownloadUrl = release };
        var dialogs = new AnsweringDialogs();
        var (host, module) = Start(page, s => s.AddSingleton<IDialogService>(dialogs)
            .AddSingleton<IAboutConfiguration>(new AboutConfiguration { ProductName = "VelneBex", Description = "", Version = "1.15.0", WebsiteUrl = "", Copyright = "" })
            .AddSingleton<IUpdateManifestSource>(new Manifest(() => latest ?? throw new HttpRequestException("unreachable"))));

        Click(host, UpdatesModule.CheckForUpdatesButtonId);
        latest = new() { Version = "1.15.0" };
        Click(host, UpdatesModule.CheckForUpdatesButtonId);
        latest = null;
        Click(host, UpdatesModule.CheckForUpdatesButtonId);

        // The first check finds a newer version and asks for confirmation, the second finds the
        // same version as the About configuration and only shows a message, and the failed third
        // check asks again; AnsweringDialogs answers OK, so the release address and then the
        // configured page are opened.
        Assert.Equal(new[] { StandardDialogs.Confirmation, StandardDialogs.Message, StandardDialogs.Confirmation }, dialogs.Shown);
        Assert.Equal(new[] { release, page }, module.Opened);
    }

    [Fact]
    public void WithoutConfiguredPage_NoButton_AndNothingOpens()
    {
        var (host, module) = Start(null);
        Assert.DoesNotContain(host.ApplyRibbon("VelneBexTab").Groups.SelectMany(g => g.Items), i => i.Id == UpdatesModule.CheckForUpdatesButtonId);
        // This click only has to not throw; nothing opened is checked below together with the
        // blank-address case.
        Click(host, UpdatesModule.CheckForUpdatesButtonId);

        // A blank page address is refused too.
        var (blankHost, blank) = Start(" ");
        Click(blankHost, UpdatesModule.CheckForUpdatesButtonId);
        Assert.Empty(module.Opened.Concat(blank.Opened));
    }

    [Fact]
    public void AfterShutdown_ClicksAreIgnored()
    {
        var (host, module) = Start("https://product.example/go/update");
        module.OnShutdown();
        Click(host, UpdatesModule.CheckForUpdatesButtonId);
        Assert.Empty(module.Opened);
    }
}
