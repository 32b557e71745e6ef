/*
 * Starts the About module on the test host with and without an About configuration. With one, it
 * expects a single settings panel registration whose view model carries every configured product
 * field. Without one, it expects no panel registration and no registered view model.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.XllExpress.Module.About;
using Mimebex.XllExpress.Module.About.Contracts;
using Mimebex.XllExpress.Module.About.ViewModels;

namespace Mimebex.Tests.Modules;

public class AboutModuleTests
{
    /// <summary>
    /// A null config registers nothing, so the module sees no IAboutConfiguration, which is the
    /// case the second test needs.
    /// </summary>
    private static ModuleHost Start(IAboutConfiguration? config) => ModuleHost.Start(s =>
    {
        if (config is not null) s.AddSingleton(config);
    }, c => new AboutModule(c));

    [Fact]
    public void Start_AddsAboutPanel_ShowingTheHostProductInfo()
    {
        var host = Start(new AboutConfiguration
        {
            ProductName = "VelneBex", Description = "Petroleum engineering functions", Version = "1.15.0",
            WebsiteUrl = "https://product.example/", Copyright = "Mimebex",
        });

        var registration = Assert.Single(host.Panels.Registrations);
        // Type and order are compared as one tuple, so a failure reports both values together.
        Assert.Equal((typeof(AboutSectionViewModel), 90), (registration.PanelType, registration.Order));

        var panel = Assert.IsType<AboutSectionViewModel>(Assert.Single(host.Panels.CreatePanels(host.Services)));
        Assert.Equal("About", panel.Name);
        var p = panel.ProductModel;
        Assert.Equal(("VelneBex", "Petroleum engineering functions", "1.15.0", "https://product.example/", "Mimebex"),
            (p.Name, p.Description, p.Version, p.WebsiteUrl, p.Copyright));
    }

    [Fact]
    public void WithoutConfiguration_NoPanelAndNoViewModel()
    {
        var host = Start(null);
        Assert.Empty(host.Panels.Registrations);
        Assert.DoesNotContain(host.Collection, d => d.ServiceType == typeof(AboutSectionViewModel));
    }
}
