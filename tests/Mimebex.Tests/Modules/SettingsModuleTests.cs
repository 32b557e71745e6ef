using Microsoft.Extensions.DependencyInjection;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Extensibility.Settings;
using Mimebex.XllExpress.Module.About;
using Mimebex.XllExpress.Module.About.Contracts;
using Mimebex.XllExpress.Module.About.ViewModels;
using Mimebex.XllExpress.Module.Settings;
using Mimebex.XllExpress.Module.Settings.Contracts;
using Mimebex.XllExpress.Module.Settings.Contracts.Messages;

namespace Mimebex.Tests.Modules;

public class SettingsModuleTests
{
    private static readonly AboutConfiguration About = new()
    {
        ProductName = "VelneBex", Description = "d", Version = "1.2.3", WebsiteUrl = "https://product.example/", Copyright = "c",
    };

    private static ModuleHost Start(bool configured) => ModuleHost.Start(s =>
    {
        if (configured) s.AddSingleton<ISettingsConfiguration>(new SettingsConfiguration { TabId = "VelneBexTab" });
        s.AddSingleton<IAboutConfiguration>(About).AddSingleton<IDialogService>(new NoDialogs());
    }, c => new SettingsModule(c), c => new AboutModule(c));

    private sealed class NoDialogs : IDialogService
    {
        public void Show(string name, IDialogParameters parameters, DialogCallback callback) => throw new NotSupportedException();
        public void ShowDialog(string name, IDialogParameters parameters, DialogCallback callback) => throw new NotSupportedException();
    }

    [Fact]
    public void Start_AddsSettingsGroupWithButton_AtEndOfConfiguredTab()
    {
        var tab = Start(true).ApplyRibbon("VelneBexTab", new RibbonGroup("ToolsGroup", "Library"));

        Assert.Equal(new[] { "ToolsGroup", SettingsIds.Groups.Settings }, tab.Groups.Select(g => g.Id));
        var button = Assert.IsType<RibbonButton>(Assert.Single(tab.Groups[1].Items));
        Assert.Equal(SettingsIds.Controls.SettingsButton, button.Id);
    }

    [Fact]
    public void WithoutConfiguration_NoRibbon_AndOpenRequestsAreIgnored()
    {
        var host = Start(false);

        Assert.False(host.Ribbon.HasRegistrations);
        // Both open paths stop at the missing-configuration guard, before any window is made.
        host.Messenger.Send(new RibbonOnActionMessage(SettingsIds.Controls.SettingsButton, null));
        host.Messenger.Send(new OpenSettingsMessage(typeof(AboutSectionViewModel)));
    }

    [Fact]
    public void ViewModel_GathersOtherModulesPanels_AndPreselectsByExactType()
    {
        var host = Start(true);
        host.Panels.AddPanel(_ => new object(), order: 1); // not a settings panel: dropped

        using var vm = host.Services.GetRequiredService<SettingsViewModel>();
        var about = Assert.IsType<AboutSectionViewModel>(Assert.Single(vm.Panels));
        Assert.Equal("1.2.3", about.ProductModel.Version);

        vm.SelectedPanel = null;
        SettingsModule.PreselectPanel(vm, typeof(SettingsPanelBase)); // base type: no match
        Assert.Null(vm.SelectedPanel);
        SettingsModule.PreselectPanel(vm, typeof(AboutSectionViewModel));
        Assert.Same(about, vm.SelectedPanel);
    }
}
