/*
 * Checks that a configured Settings module appends a settings group, holding one button, after the
 * groups already on the named tab. It also checks that SettingsViewModel is registered as
 * transient, and that without configuration the module contributes nothing to the ribbon.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Extensibility.Settings;
using Mimebex.XllExpress.Module.Settings;
using Mimebex.XllExpress.Module.Settings.Contracts;

namespace Mimebex.Tests.Modules;

/// <summary>
/// The dialog path (OpenSettings, SettingsViewModel's constructor) needs WPF and is not run here.
/// </summary>
public class SettingsModuleTests
{
    private static ModuleHost Start(bool configured) => ModuleHost.Start(s =>
    {
        if (configured) s.AddSingleton<ISettingsConfiguration>(new SettingsConfiguration { TabId = "VelneBexTab" });
    }, c => new SettingsModule(c));

    [Fact]
    public void Start_AddsSettingsGroupWithButton_AtEndOfConfiguredTab()
    {
        var host = Start(true);
        // Only ToolsGroup is on the tab before contributions apply, so the expected order shows
        // the settings group goes after existing groups.
        var tab = host.ApplyRibbon("VelneBexTab", new RibbonGroup("ToolsGroup", "Library"));

        Assert.Equal(new[] { "ToolsGroup", SettingsIds.Groups.Settings }, tab.Groups.Select(g => g.Id));
        var button = Assert.IsType<RibbonButton>(Assert.Single(tab.Groups[1].Items));
        Assert.Equal(SettingsIds.Controls.SettingsButton, button.Id);
        // Transient: each open gathers the panels registered so far.
        Assert.Equal(ServiceLifetime.Transient,
            Assert.Single(host.Collection, d => d.ServiceType == typeof(SettingsViewModel)).Lifetime);
    }

    [Fact]
    public void WithoutConfiguration_ContributesNothingToTheRibbon()
    {
        Assert.False(Start(false).Ribbon.HasRegistrations);
    }
}
