using System.Windows.Media;

using CommunityToolkit.Mvvm.Messaging;

using Material.Icons;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Mimebex.Excel.Core;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Module.Functions.Contracts;
using Mimebex.XllExpress.Module.Functions.ViewModels;
using Mimebex.XllExpress.Module.Functions.Views;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.XllExpress.Module.Functions;

/// <summary>
/// The Function Browser module. <see cref="Configure"/> wires up the ribbon button and
/// <see cref="ConfigureTaskPanes"/> registers the grouped task pane with its docking tool
/// via the builder APIs; the button shows the pane. Smart Search is controlled by
/// <see cref="IFunctionBrowserConfiguration.EnableSearch"/>, resolved from DI.
/// </summary>
[AppModule(Id = "Mimebex.XllExpress.Functions", Name = "Function Browser", LoadOrder = 150)]
public sealed class FunctionBrowserModule : ExcelModuleBase, ITaskPaneContributor
{
    /// <summary>
    /// Must stay the same in RegisterDockingTool and in the Show call in ShowLibraryPane, because
    /// both use it to identify the same tool.
    /// </summary>
    private const string ToolId = "functionBrowser";

    /// <summary>
    /// This is assigned only in Configure. It stays null when the configuration is not registered.
    /// ConfigureTaskPanes and ShowLibraryPane then return early, so Configure must run before
    /// ConfigureTaskPanes or the pane is never registered.
    /// </summary>
    private IFunctionBrowserConfiguration _config;

    public override ModuleDescriptor Describe() => new()
    {
        Description = "Browse, search, and learn about functions with rich documentation"
    };

    public FunctionBrowserModule(IAddinContext context)
        : base(context)
    {
    }

    public override void ConfigureServices(IServiceCollection services)
    {
        // Transient, so each resolution gives a new view model. The pane's viewModelFactory
        // resolves through here, so each created view gets its own instance.
        services.AddTransient<FunctionBrowserViewModel>(sp =>
        {
            // GetRequiredService throws if the configuration is missing. The pane that resolves
            // this view model is registered only when Configure found the configuration.
            var config = sp.GetRequiredService<IFunctionBrowserConfiguration>();
            // Resolved once so the same instance is passed both as the repository and, through the
            // cast, as the status provider.
            var functionDocRepository = sp.GetRequiredService<IFunctionDocRepository>();

            // GetService arguments are optional and arrive as null when not registered.
            // GetRequiredService arguments throw instead.
            return new FunctionBrowserViewModel(
                functionDocRepository,
                sp.GetRequiredService<IFunctionDocCatalog>(),
                sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<FunctionBrowserViewModel>>(),
                sp.GetRequiredService<IMessenger>(),
                sp.GetRequiredService<IUIDispatcher>(),
                functionDocRepository as ISourceStatusProvider,  // null if the repository doesn't implement it
                sp.GetService<ICellWriter>(),
                sp.GetRequiredService<ISnippetInserter>(),
                config.EnableSearch,
                sp.GetService<IFunctionTreeSource>(),
                // null IFunctionCacheCleaner → toolbar button hidden.
                sp.GetService<IFunctionCacheCleaner>(),
                sp.GetService<ISnippetValidator>(),
                sp.GetService<IDialogService>(),
                sp.GetService<SnippetResolver>());
        });
    }

    public override void Configure(IExcelKernelBuilder builder)
    {
        // Services may be null. The null-conditional then leaves _config null, which is handled
        // the same way as an unregistered configuration.
        _config = Services?.GetService<IFunctionBrowserConfiguration>();

        if (_config is null)
        {
            Logger.LogWarning(
                "{Module}: IFunctionBrowserConfiguration not registered in DI — skipping ribbon and pane contributions. " +
                "The Functions button and pane will not appear.", nameof(FunctionBrowserModule));
            // Returning here leaves _config null. No button is added, no pane is registered, and
            // ShowLibraryPane does nothing.
            return;
        }

        // Ribbon button in the configured target group. Use AddButtonToGroup so the
        // button lands inside the existing built-in (or previously-registered) group.
        // When ButtonReferenceId is set, position the button AFTER the referenced
        // built-in control.
        var button = new RibbonButton("FunctionBrowserButton", "Functions")
        {
            Size = "large",
            ImageMso = _config.ButtonImageMso,
            OnAction = "OnAction",
            Screentip = "Function Browser",
            Supertip = "Browse and search all functions with detailed documentation, examples, and formulas.",
            GetEnabled = "GetEnabled",
        };

        var refId = _config.ButtonReferenceId;
        // An empty reference id is treated like null and falls back to the default position.
        if (!string.IsNullOrEmpty(refId))
        {
            builder.Ribbon.AddButtonToGroup(
                _config.TargetGroupId,
                button,
                RibbonPosition.After,
                refId);
        }
        else
        {
            builder.Ribbon.AddButtonToGroup(
                _config.TargetGroupId,
                button,
                RibbonPosition.AtEnd);
        }
    }

    /// <summary>
    /// Registers the Function Browser pane and its docking tool. The tool gets its own
    /// Material icon; the view and view model are resolved lazily from DI when the pane
    /// is first shown.
    /// </summary>
    public void ConfigureTaskPanes(ITaskPaneBuilder builder)
    {
        if (_config is null)
        {
            return;
        }

        // Each typeof names one type from an assembly the pane's content depends on, so that
        // assembly is tied to the pane registration.
        builder.RegisterGroupedPane(
            _config.TargetPaneId,
            _config.PaneTitle,
            TaskPanePosition.Right,
            _config.PaneDefaultWidth,
            assemblyHints:
            [
                typeof(Wpf.Markdown.Markdig.Controls.MarkdownView),  // Mimebex.Wpf.Markdown
                typeof(Material.Icons.WPF.MaterialIcon),              // Material.Icons.WPF
                typeof(ActiproSoftware.Windows.Controls.Grids.TreeListBox),  // ActiproSoftware.Grids.Wpf
            ]);

        // toolPaneId must equal the grouped pane id registered above. ShowLibraryPane opens the
        // tool by the same pane id and ToolId.
        builder.RegisterDockingTool(
            paneId: _config.TargetPaneId,
            toolId: ToolId,
            title: _config.ToolTitle,
            viewFactory: () => new FunctionBrowserView(),
            viewModelFactory: sp => sp.GetRequiredService<FunctionBrowserViewModel>(),
            dockSide: ToolDockSide.Right,
            dockSize: null,
            imageMso: _config.ToolImageMso,
            order: _config.ToolOrder,
            icon: PaneToolBarIcons.Get(MaterialIconKind.FunctionVariant),
            description: "Browse, search, and learn about functions with rich documentation",
            toolBar: BuildToolBar(_config));
    }

    private IReadOnlyList<PaneToolBarItem> BuildToolBar(IFunctionBrowserConfiguration config)
    {
        // Items are listed in display order. The separators and the spacer depend on where they
        // sit among the buttons.
        var items = new List<PaneToolBarItem>
        {
            // View-mode selector — two toggle buttons for the Tree and List views; their
            // checked state is bound to IsTreeViewPreferred / IsListViewPreferred.
            new PaneToolBarToggle("IsTreeViewPreferred")
            {
                // The bound property names in the toggle constructors are plain strings, unlike
                // the command paths, which use nameof. Renaming those view model properties is not
                // caught by the compiler.
                Key = "FunctionBrowserTreeView",
                AutomationId = "FunctionBrowser_ToolBarTreeView",
                Label = "Tree",
                Icon = PaneToolBarIcons.Get(MaterialIconKind.FileTree),
                ToolTip = "Browse the curated hierarchy",
                CommandPath = nameof(FunctionBrowserViewModel.ShowTreeCommand),
            },
            new PaneToolBarToggle("IsListViewPreferred")
            {
                Key = "FunctionBrowserListView",
                AutomationId = "FunctionBrowser_ToolBarListView",
                Label = "List",
                Icon = PaneToolBarIcons.Get(MaterialIconKind.FormatListBulleted),
                ToolTip = "Browse a flat list of every function",
                CommandPath = nameof(FunctionBrowserViewModel.ShowListCommand),
            },

            // Visual separator between the view selector and the expand / cache
            // buttons — keeps "what am I looking at" distinct from "what action
            // will I perform."
            new PaneToolBarSeparator { Key = "FunctionBrowserViewSep" },

            new PaneToolBarButton(nameof(FunctionBrowserViewModel.ExpandAllCommand)) { Key = "FunctionBrowserExpandAll",  AutomationId = "FunctionBrowser_ToolBarExpandAll",  Label = "Expand all",  Icon = PaneToolBarIcons.Get(MaterialIconKind.UnfoldMoreHorizontal),   ToolTip = "Expand every branch" },
            new PaneToolBarButton(nameof(FunctionBrowserViewModel.CollapseAllCommand)) { Key = "FunctionBrowserCollapseAll",  AutomationId = "FunctionBrowser_ToolBarCollapseAll",  Label = "Collapse all", Icon = PaneToolBarIcons.Get(MaterialIconKind.UnfoldLessHorizontal), ToolTip = "Collapse every branch" },
        };

        // "Clear Cache" only appears when an IFunctionCacheCleaner is registered,
        // preceded by its own separator so the cache controls read as a unit.
        if (Services?.GetService<IFunctionCacheCleaner>() is not null)
        {
            // The separator is added only together with the button, so no trailing separator is
            // left when there is no cache cleaner.
            items.Add(new PaneToolBarSeparator { Key = "FunctionBrowserCacheSep" });
            items.Add(new PaneToolBarButton(nameof(FunctionBrowserViewModel.ClearCacheCommand)) { Key = "FunctionBrowserClearCache", AutomationId = "FunctionBrowser_ToolBarClearCache", Label = "Clear Cache", Icon = PaneToolBarIcons.Get(MaterialIconKind.Refresh), ToolTip = "Clear the cached results of every function, forcing recalculation" });
        }

        if (config.EnableSearch)
        {
            // The spacer and search box are added last so the search box ends up at the far right.
            // "SearchText" is a plain string binding path.
            items.Add(new PaneToolBarSpacer { Key = "FunctionBrowserSpacer" });                                                                                                           // pushes Search right
            items.Add(new PaneToolBarSearchBox("SearchText")
            {
                Key = "FunctionBrowserSearch",
                AutomationId = "FunctionBrowser_ToolBarSearch",
                PlaceholderText = "Search functions…",
            });
        }

        return items;
    }

    public override void OnInitialized(IServiceProvider serviceProvider)
    {
        // Registered with this module as the recipient, so UnregisterAll in OnShutdown removes the
        // handler.
        Messenger.Register<RibbonOnActionMessage>(this, (_, msg) =>
        {
            // Must match the id given to the RibbonButton in Configure; the two are separate
            // literals.
            if (msg.ControlId == "FunctionBrowserButton")
            {
                Logger.LogDebug("Function Browser button clicked");
                ShowLibraryPane();
            }
        });
    }

    /// <summary>
    /// Opens the Function Browser in the task pane. Called when the ribbon button is
    /// clicked, via the handler registered in <see cref="OnInitialized"/>.
    /// </summary>
    public void ShowLibraryPane()
    {
        // Without a configuration no pane was registered, so there is nothing to show.
        if (_config is null)
        {
            return;
        }

        // Failures are logged and not rethrown, so they do not escape the ribbon message handler.
        try
        {
            // Services has no null check here. A non-null _config means Services was non-null when
            // Configure ran.
            var taskPaneManager = Services.GetService<ModuleTaskPaneManager>();
            if (taskPaneManager is null)
            {
                Logger.LogWarning("ModuleTaskPaneManager not available");
                return;
            }

            // Show the specific Function Browser tool by its tool ID
            taskPaneManager.Show(_config.TargetPaneId, ToolId);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error showing Function Browser in pane");
        }
    }

    public override void OnShutdown()
    {
        // Removes the ribbon handler registered in OnInitialized.
        Messenger.UnregisterAll(this);
    }
}
