using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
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

    private static (ModuleHost Host, Recording Module) Start(string? downloadPage)
    {
        Recording module = null!;
        var host = ModuleHost.Start(s =>
        {
            s.AddSingleton<ISettingsConfiguration>(new SettingsConfiguration { TabId = "VelneBexTab" });
            if (downloadPage is not null) s.AddSingleton<IUpdateConfiguration>(new UpdateConfiguration { DownloadPageUrl = downloadPage });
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
    public void WithoutConfiguredPage_NoButton_AndNothingOpens()
    {
        var (host, module) = Start(null);
        Assert.DoesNotContain(host.ApplyRibbon("VelneBexTab").Groups.SelectMany(g => g.Items), i => i.Id == UpdatesModule.CheckForUpdatesButtonId);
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
