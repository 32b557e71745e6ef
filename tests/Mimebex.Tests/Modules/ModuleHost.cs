/*
 * Starts modules in the same steps as the add-in bootstrap. It registers the shared builders and
 * messenger, lets the test add its own services, then runs ConfigureServices, one provider build,
 * the contribution pass and OnInitialized, in that order. The host is also the IAddinContext
 * handed to each module factory, so modules use the same messenger and builders that tests inspect
 * afterwards. ApplyRibbon replays the collected ribbon contributions onto a tab the test builds.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.Tests.Modules;

/// <summary>Starts modules as the bootstrap does: host services, ConfigureServices, contribution pass, OnInitialized.</summary>
internal sealed class ModuleHost : IAddinContext
{
    /// <summary>
    /// Null until Start builds the provider, so DialogService only works once Start has reached
    /// that point.
    /// </summary>
    public IServiceProvider Services { get; private set; } = null!;
    public IMessenger Messenger { get; } = new StrongReferenceMessenger();
    public IRibbonItemMetadataProvider MetadataProvider { get; } = new RibbonItemMetadataProvider();
    public IDialogService DialogService => Services.GetRequiredService<IDialogService>();
    public ILogger CreateLogger<T>() => NullLogger.Instance;
    public ILogger CreateLogger(Type type) => NullLogger.Instance;

    public ServiceCollection Collection { get; } = new();
    public RibbonBuilder Ribbon { get; } = new();
    public SettingsPanelBuilder Panels { get; } = new();

    public static ModuleHost Start(Action<IServiceCollection> host, params Func<IAddinContext, ExcelModuleBase>[] modules)
    {
        var h = new ModuleHost();
        var s = h.Collection;
        // Ribbon and Panels are registered both as concrete types and behind their interfaces with
        // the same instance, so modules and tests share one builder.
        s.AddLogging().AddSingleton(h.Messenger).AddSingleton(h.MetadataProvider)
            .AddSingleton<IUdfBuilder>(new UdfBuilder()).AddSingleton(h.Ribbon).AddSingleton<IRibbonBuilder>(h.Ribbon)
            .AddSingleton<IContextMenuBuilder>(new ContextMenuBuilder()).AddSingleton(h.Panels)
            .AddSingleton<ISettingsPanelBuilder>(h.Panels).AddSingleton<IMcpToolBuilder>(new McpToolBuilder());
        host(s);
        // Modules are created after the test's services are added, and every ConfigureServices
        // call finishes before the provider is built, because registrations added after
        // BuildServiceProvider are not seen by it.
        var started = modules.Select(m => m(h)).ToList();
        started.ForEach(m => m.ConfigureServices(s));
        h.Services = s.BuildServiceProvider();
        started.ForEach(m => m.RunContributionLeg(h.Services));
        started.ForEach(m => ((IAppModule)m).OnInitialized(h.Services));
        return h;
    }

    /// <summary>The host's tab holding the given groups, with every module contribution applied.</summary>
    public RibbonTab ApplyRibbon(string tabId, params RibbonGroup[] groups)
    {
        var tab = new RibbonTab(tabId, tabId);
        foreach (var g in groups) tab.AddGroup(g);
        var ui = new RibbonCustomUI();
        ui.AddTab(tab);
        Ribbon.ApplyTo(ui);
        return tab;
    }
}
