/*
 * Starts the product feedback module against a setting service stored in a fresh temporary folder.
 * It checks the panel's order and that loading shows the stored choice without saving or asking
 * for a restart. It checks that a real change is saved and sends exactly one RestartExcelMessage,
 * and that setting the same value again sends none. Without a feedback configuration, it expects
 * no panel and no registered view model.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Setting;
using Mimebex.XllExpress.Extensibility.Settings.Messages;
using Mimebex.XllExpress.Module.ProductFeedback;
using Mimebex.XllExpress.Module.ProductFeedback.Contracts;
using Mimebex.XllExpress.Module.ProductFeedback.ViewModels;

namespace Mimebex.Tests.Modules;

public sealed class ProductFeedbackModuleTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder and stored
    /// settings never leak between tests; Dispose deletes it.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "mimebex-feedback-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    private ModuleHost Start(bool configured) => ModuleHost.Start(s =>
    {
        s.AddSingleton<ICoreSettingService>(new SettingService(_dir));
        if (configured)
            s.AddSingleton<IFeedbackConfiguration>(new FeedbackConfiguration
            {
                ApplicationInsightsConnectionString = "", ProductName = "VelneBex", ProductVersion = "1.15.0", DefaultEnabled = true,
            });
    }, c => new ProductFeedbackModule(c));

    [Fact]
    public void Panel_ShowsStoredChoice_AndSavesEachChangeWithOneRestartRequest()
    {
        // false is stored before start through a separate SettingService on the same folder, while
        // DefaultEnabled is true, so the panel must read the stored value rather than the default.
        new SettingService(_dir).SetProductFeedback(false);
        var host = Start(true);
        var restarts = 0;
        host.Messenger.Register<RestartExcelMessage>(this, (_, _) => restarts++);

        Assert.Equal(95, Assert.Single(host.Panels.Registrations).Order);
        var panel = Assert.IsType<ProductFeedbackSectionViewModel>(Assert.Single(host.Panels.CreatePanels(host.Services)));

        // Loading shows the stored value and neither saves nor asks for a restart.
        Assert.False(panel.IsProductFeedbackEnabled);
        Assert.Equal(0, restarts);

        panel.IsProductFeedbackEnabled = true;
        Assert.True(new SettingService(_dir).GetProductFeedback());
        Assert.Equal(1, restarts);

        // The same value again is no change.
        panel.IsProductFeedbackEnabled = true;
        Assert.Equal(1, restarts);
    }

    [Fact]
    public void WithoutConfiguration_NoPanel()
    {
        var host = Start(false);
        Assert.Empty(host.Panels.Registrations);
        Assert.DoesNotContain(host.Collection, d => d.ServiceType == typeof(ProductFeedbackSectionViewModel));
    }
}
