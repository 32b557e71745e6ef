/*
 * Adds a Blueprints ribbon button and a docked task-pane tool for browsing, searching and
 * inserting worksheet blueprints. ConfigureServices registers a validator and a view-model
 * factory. Configure reads the blueprint configuration and places the button, and
 * ConfigureTaskPanes uses that same configuration to register the pane, the tool and its toolbar.
 * A click arrives as a ribbon message handled in OnInitialized, which calls ShowLibraryPane to
 * open the tool. The configuration field is shared state: ConfigureTaskPanes and ShowLibraryPane
 * do nothing until Configure has stored a non-null value, and OnShutdown drops the message
 * subscription.
 */
using CommunityToolkit.Mvvm.Messaging;
using ExcelDna.Integration;
using Material.Icons;
using Material.Icons.WPF;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Windows;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Excel.Blueprints.OpenXml;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Module.Blueprints.Contracts;
using Mimebex.XllExpress.Module.Blueprints.Services;
using Mimebex.XllExpress.Module.Blueprints.ViewModels;
using Mimebex.XllExpress.Module.Blueprints.Views;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.XllExpress.Module.Blueprints;

[AppModule(Id = "Mimebex.XllExpress.Blueprints", Name = "Blueprint Manager", LoadOrder = 151)]
public sealed class BlueprintManagerModule : ExcelModuleBase, ITaskPaneContributor
{
    /// <summary>
    /// Used both when registering the docking tool and when showing it, so the two uses must stay
    /// equal.
    /// </summary>
    private const string ToolId = "blueprintManager";
    /// <summary>
    /// Set only by Configure; while it is null, no pane is registered and ShowLibraryPane returns
    /// without acting.
    /// </summary>
    private IBlueprintConfiguration? _config;

    public override ModuleDescriptor Describe() =>
        new() { Description = "Browse, search, and insert reusable Excel worksheet blueprints" };

    public BlueprintManagerModule(IAddinContext context) : base(context) { }

    public override void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IBlueprintValidator, BlueprintValidator>();
        // Transient, so each resolution builds a new view model and reads EnableSearch from the
        // configuration at that moment.
        services.AddTransient(sp =>
        {
            var config = sp.GetRequiredService<IBlueprintConfiguration>();
            var provider = sp.GetRequiredService<IBlueprintProvider>();
            // The provider is also passed cast as a source-status provider, which is null if it
            // does not implement that interface; the dialog service and tree source are optional
            // and are null when unregistered.
            return new BlueprintManagerViewModel(
                provider,
                sp.GetRequiredService<IBlueprintValidator>(),
                sp.GetRequiredService<IBlueprintInserter>(),
                sp.GetRequiredService<ILogger<BlueprintManagerViewModel>>(),
                sp.GetRequiredService<Mimebex.Excel.Core.IUIDispatcher>(),
                provider as Mimebex.XllExpress.DataSources.ISourceStatusProvider,
                sp.GetService<Mimebex.XllExpress.Extensibility.Dialogs.IDialogService>(),
                config.EnableSearch,
                sp.GetService<IBlueprintTreeSource>());
        });
    }

    public override void Configure(IExcelKernelBuilder builder)
    {
        // Services may itself be null here, which also leaves the configuration null and leads to
        // the early return below.
        _config = Services?.GetService<IBlueprintConfiguration>();
        if (_config is null)
        {
            Logger.LogWarning("{Module}: IBlueprintConfiguration not registered in DI — skipping ribbon and pane contributions. The Blueprints button and pane will not appear.", nameof(BlueprintManagerModule));
            return;
        }

        var cfg = _config;

        var button = new Extensibility.Ribbon.Models.RibbonButton("BlueprintManagerButton", "Blueprints")
        {
            Size = "large",
            ImageMso = cfg.ButtonImageMso,
            OnAction = "OnAction",
            Screentip = "Blueprint Manager",
            Supertip = "Browse, preview, and insert reusable Excel worksheet blueprints.",
            GetEnabled = "GetEnabled"
        };

        // A null or empty reference id places the button at the end of the target group instead of
        // after that control.
        var refId = cfg.ButtonReferenceId;
        if (!string.IsNullOrEmpty(refId))
        {
            builder.Ribbon.AddButtonToGroup(cfg.TargetGroupId, button, RibbonPosition.After, refId);
        }
        else
        {
            builder.Ribbon.AddButtonToGroup(cfg.TargetGroupId, button, RibbonPosition.AtEnd);
        }
    }

    public void ConfigureTaskPanes(ITaskPaneBuilder builder)
    {
        if (_config is null) return;

        builder.RegisterGroupedPane(_config.TargetPaneId,
            _config.PaneTitle,
            TaskPanePosition.Right,
            _config.PaneDefaultWidth,
            [
                typeof(Mimebex.Wpf.Markdown.Markdig.Controls.MarkdownView),
                typeof(MaterialIcon),
                typeof(ActiproSoftware.Windows.Controls.Grids.TreeListBox)
            ]);

        // The view comes from the factory, while its view model is resolved from the container,
        // giving a fresh transient instance per resolution.
        builder.RegisterDockingTool(
            _config.TargetPaneId, 
            ToolId,
            _config.ToolTitle, 
            () => new BlueprintManagerView(),
            sp => sp.GetRequiredService<BlueprintManagerViewModel>(),
            ToolDockSide.Right,
            imageMso: _config.ToolImageMso,
            order: _config.ToolOrder,
            icon: PaneToolBarIcons.Get(MaterialIconKind.FileTableOutline),
            description: "Browse, search, and insert reusable Excel worksheet blueprints",
            toolBar: BuildToolBar(_config));
    }

    /// <summary>
    /// Builds the toolbar in display order: tree and list toggles, a separator, expand and collapse
    /// buttons, and then a spacer and search box only when search is enabled.
    /// </summary>
    private static IReadOnlyList<PaneToolBarItem> BuildToolBar(IBlueprintConfiguration config)
    {
        var items = new List<PaneToolBarItem>();

        // These names are plain strings, so the compiler does not check them against any members
        // they refer to.
        items.Add(new PaneToolBarToggle("IsTreeViewPreferred")
        {
            Key = "BlueprintManagerTreeView",
            AutomationId = "BlueprintManager_ToolBarTreeView",
            Label = "Tree",
            Icon = PaneToolBarIcons.Get(MaterialIconKind.FileTreeOutline),
            ToolTip = "Browse the curated hierarchy",
            CommandPath = "ShowTreeCommand"
        });

        items.Add(new PaneToolBarToggle("IsListViewPreferred")
        {
            Key = "BlueprintManagerListView",
            AutomationId = "BlueprintManager_ToolBarListView",
            Label = "List",
            Icon = PaneToolBarIcons.Get(MaterialIconKind.FormatListBulleted),
            ToolTip = "Browse a flat list of every blueprint",
            CommandPath = "ShowListCommand"
        });

        items.Add(new PaneToolBarSeparator { Key = "BlueprintManagerViewSep" });

        items.Add(new PaneToolBarButton("ExpandAllCommand")
        {
            Key = "BlueprintManagerExpandAll",
            AutomationId = "BlueprintManager_ToolBarExpandAll",
            Label = "Expand all",
            Icon = PaneToolBarIcons.Get(MaterialIconKind.ExpandAll),
            ToolTip = "Expand every branch"
        });

        items.Add(new PaneToolBarButton("CollapseAllCommand")
        {
            Key = "BlueprintManagerCollapseAll",
            AutomationId = "BlueprintManager_ToolBarCollapseAll",
            Label = "Collapse all",
            Icon = PaneToolBarIcons.Get(MaterialIconKind.CollapseAll),
            ToolTip = "Collapse every branch"
        });

        // Uses the same EnableSearch flag that is passed to the view model, so the search box and
        // the view model's search setting stay in step.
        if (config.EnableSearch)
        {
            items.Add(new PaneToolBarSpacer { Key = "BlueprintManagerSpacer" });
            items.Add(new PaneToolBarSearchBox("SearchText")
            {
                Key = "BlueprintManagerSearch",
                AutomationId = "BlueprintManager_ToolBarSearch",
                PlaceholderText = "Search blueprints…"
            });
        }

        return items;
    }

    public override void OnInitialized(IServiceProvider serviceProvider)
    {
        Messenger.Register<RibbonOnActionMessage>(this, (_, msg) =>
        {
            // Must equal the id given to the ribbon button in Configure; messages from other
            // controls are ignored.
            if (msg.ControlId == "BlueprintManagerButton")
            {
                Logger.LogDebug("Blueprint Manager button clicked");

                ShowLibraryPane();
            }
        });
    }

    public void ShowLibraryPane()
    {
        if (_config is null) return;

        try
        {
            // The pane manager is looked up on every click; if it is absent, a warning is logged
            // and nothing is shown.
            var manager = Services.GetService<ModuleTaskPaneManager>();
            if (manager is null)
            {
                Logger.LogWarning("ModuleTaskPaneManager not available");
                return;
            }

            manager.Show(_config.TargetPaneId, ToolId);
        }
        catch (Exception ex)
        {
            // Any failure while showing the pane is logged and swallowed, so it does not escape
            // the message handler.
            Logger.LogError(ex, "Error showing Blueprint Manager in pane");
        }
    }

    /// <summary>
    /// Removes the click subscription registered in OnInitialized.
    /// </summary>
    public override void OnShutdown() => Messenger.UnregisterAll(this);
}
