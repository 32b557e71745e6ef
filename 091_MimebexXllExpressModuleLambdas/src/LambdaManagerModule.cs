/*
 * Adds a Lambda Manager tool to an Excel add-in. It registers a view model and a conflict
 * validator in DI, places a ribbon button, registers a docking tool with its toolbar in a shared
 * grouped pane, and opens that tool when the button is clicked. Configure reads
 * ILambdaConfiguration into _config; ConfigureTaskPanes and ShowLibraryPane return early while
 * _config is null, so they contribute nothing unless Configure found the configuration. Clicks
 * reach ShowLibraryPane through a messenger registration made in OnInitialized and removed in
 * OnShutdown.
 */
using CommunityToolkit.Mvvm.Messaging;

using Material.Icons;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Mimebex.Excel.Core;
using Mimebex.Excel.Lambdas.Core;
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
using Mimebex.XllExpress.Module.Lambdas.Contracts;
using Mimebex.XllExpress.Module.Lambdas.Services;
using Mimebex.XllExpress.Module.Lambdas.ViewModels;
using Mimebex.XllExpress.Module.Lambdas.Views;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.XllExpress.Module.Lambdas;

/// <summary>
/// The Lambda Manager module: a ribbon button and a docking tool in the shared Library pane,
/// both placed from <see cref="ILambdaConfiguration"/> resolved from DI. Without that
/// configuration the module contributes nothing.
/// </summary>
[AppModule(Id = "Mimebex.XllExpress.Lambdas", Name = "Lambda Manager", LoadOrder = 150)]
public sealed class LambdaManagerModule : ExcelModuleBase, ITaskPaneContributor
{
    /// <summary>Shared by RegisterDockingTool and the Show call in ShowLibraryPane.</summary>
    private const string ToolId = "lambdaManager";

    /// <summary>
    /// Stays null until Configure runs, and remains null when DI has no ILambdaConfiguration or
    /// Services is null.
    /// </summary>
    private ILambdaConfiguration? _config;

    /// <summary>
    /// Only the description is set; every other descriptor property keeps its default.
    /// </summary>
    public override ModuleDescriptor Describe() => new()
    {
        Description = "Browse, search, and add reusable Excel LAMBDA functions to the workbook"
    };

    public LambdaManagerModule(IAddinContext context)
        : base(context)
    {
    }

    public override void ConfigureServices(IServiceCollection services)
    {
        // A singleton, so every view model instance shares one validator.
        services.AddSingleton<ILambdaConflictValidator, LambdaConflictValidator>();

        // Transient: each tool view gets its own view model. The status provider is the lambda
        // provider itself when it implements ISourceStatusProvider.
        services.AddTransient(sp =>
        {
            // The configuration and lambda provider are required, so resolving the view model
            // throws if either is unregistered.
            var config = sp.GetRequiredService<ILambdaConfiguration>();
            var lambdas = sp.GetRequiredService<ILambdaProvider>();
            // The status argument is null when the provider does not implement
            // ISourceStatusProvider, and each GetService argument is null when unregistered.
            // EnableSearch and EnableInsertIntoSheet are read once, when each view model is built.
            return new LambdaManagerViewModel(
                lambdas,
                sp.GetRequiredService<ILambdaInstaller>(),
                sp.GetRequiredService<ILambdaConflictValidator>(),
                sp.GetRequiredService<ILogger<LambdaManagerViewModel>>(),
                sp.GetRequiredService<IUIDispatcher>(),
                lambdas as ISourceStatusProvider,
                sp.GetService<IDialogService>(),
                config.EnableSearch,
                config.EnableInsertIntoSheet,
                sp.GetService<ILambdaTreeSource>(),
                sp.GetService<ILambdaPackInstaller>(),
                sp.GetService<ISnippetInserter>(),
                sp.GetService<ISnippetValidator>(),
                sp.GetService<SnippetResolver>());
        });
    }

    public override void Configure(IExcelKernelBuilder builder)
    {
        // Services may be null here, which leads to the same skip path as a missing registration.
        _config = Services?.GetService<ILambdaConfiguration>();
        if (_config is null)
        {
            Logger.LogWarning(
                "{Module}: ILambdaConfiguration not registered in DI — skipping ribbon and pane contributions. " +
                "The Lambdas button and pane will not appear.", nameof(LambdaManagerModule));
            // Returning here leaves _config null, so the task pane registration and the click
            // handler do nothing either.
            return;
        }

        // The click handler registered in OnInitialized matches on this same control id, so both
        // must use LambdaManagerButton.
        var button = new RibbonButton(LambdaManagerIds.Controls.LambdaManagerButton, "Lambdas")
        {
            Size = "large",
            ImageMso = _config.ButtonImageMso,
            OnAction = "OnAction",
            Screentip = "Lambda Manager",
            Supertip = "Browse, search, and add reusable LAMBDA functions to the workbook.",
            GetEnabled = "GetEnabled",
        };

        // ButtonReferenceId names the button of the tool before this one (see ToolOrder), so
        // the button goes right after it; without one it goes to the end of the group.
        var refId = _config.ButtonReferenceId;
        // A null or empty reference id places the button at the end of the target group instead.
        if (!string.IsNullOrEmpty(refId))
        {
            builder.Ribbon.AddButtonToGroup(_config.TargetGroupId, button, RibbonPosition.After, refId);
        }
        else
        {
            builder.Ribbon.AddButtonToGroup(_config.TargetGroupId, button, RibbonPosition.AtEnd);
        }
    }

    /// <summary>
    /// This runs independently of Configure's outcome, so it repeats the null guard instead of
    /// assuming a configuration.
    /// </summary>
    public void ConfigureTaskPanes(ITaskPaneBuilder builder)
    {
        if (_config is null)
        {
            return;
        }

        // The three Library tools each register the same grouped pane; whichever comes first
        // creates it, and the tool goes into it by the same pane id.
        builder.RegisterGroupedPane(
            _config.TargetPaneId,
            _config.PaneTitle,
            TaskPanePosition.Right,
            _config.PaneDefaultWidth);

        // The view model factory resolves the transient registration, giving each created view a
        // fresh LambdaManagerViewModel. ToolOrder positions the tool among the pane's other tools.
        builder.RegisterDockingTool(
            paneId: _config.TargetPaneId,
            toolId: ToolId,
            title: _config.ToolTitle,
            viewFactory: () => new LambdaManagerView(),
            viewModelFactory: sp => sp.GetRequiredService<LambdaManagerViewModel>(),
            dockSide: ToolDockSide.Right,
            imageMso: _config.ToolImageMso,
            order: _config.ToolOrder,
            icon: PaneToolBarIcons.Get(MaterialIconKind.FunctionVariant),
            description: "Browse, search, and add reusable Excel LAMBDA functions to the workbook",
            toolBar: BuildToolBar(_config));
    }

    /// <summary>
    /// Toolbar items bind to the view model by member name through nameof, so renaming those
    /// members keeps the bindings compiling.
    /// </summary>
    private static IReadOnlyList<PaneToolBarItem> BuildToolBar(ILambdaConfiguration config)
    {
        // Each toggle names the boolean property that shows its checked state and, via
        // CommandPath, the command it runs. Buttons name their command directly, and each Key is
        // unique within the toolbar.
        var items = new List<PaneToolBarItem>
        {
            new PaneToolBarToggle(nameof(LambdaManagerViewModel.IsTreeViewPreferred))
            {
                Key = "LambdaManagerTreeView",
                AutomationId = LambdaManagerIds.Controls.ToolBarTreeViewButton,
                Label = "Tree",
                Icon = PaneToolBarIcons.Get(MaterialIconKind.FileTree),
                ToolTip = "Browse the curated hierarchy",
                CommandPath = nameof(LambdaManagerViewModel.ShowTreeCommand),
            },
            new PaneToolBarToggle(nameof(LambdaManagerViewModel.IsListViewPreferred))
            {
                Key = "LambdaManagerListView",
                AutomationId = LambdaManagerIds.Controls.ToolBarListViewButton,
                Label = "List",
                Icon = PaneToolBarIcons.Get(MaterialIconKind.FormatListBulleted),
                ToolTip = "Browse a flat list of every lambda",
                CommandPath = nameof(LambdaManagerViewModel.ShowListCommand),
            },
            new PaneToolBarSeparator { Key = "LambdaManagerViewSep" },
            new PaneToolBarButton(nameof(LambdaManagerViewModel.ExpandAllCommand)) { Key = "LambdaManagerExpandAll", AutomationId = LambdaManagerIds.Controls.ToolBarExpandAllButton, Label = "Expand all", Icon = PaneToolBarIcons.Get(MaterialIconKind.UnfoldMoreHorizontal), ToolTip = "Expand every branch" },
            new PaneToolBarButton(nameof(LambdaManagerViewModel.CollapseAllCommand)) { Key = "LambdaManagerCollapseAll", AutomationId = LambdaManagerIds.Controls.ToolBarCollapseAllButton, Label = "Collapse all", Icon = PaneToolBarIcons.Get(MaterialIconKind.UnfoldLessHorizontal), ToolTip = "Collapse every branch" },
        };

        // The same flag goes to the view model, so the box appears only when search is enabled.
        if (config.EnableSearch)
        {
            // With EnableSearch false, neither the spacer nor the search box is added, so the
            // toolbar ends with the collapse button.
            items.Add(new PaneToolBarSpacer { Key = "LambdaManagerSpacer" });
            items.Add(new PaneToolBarSearchBox(nameof(LambdaManagerViewModel.SearchText))
            {
                Key = "LambdaManagerSearch",
                AutomationId = LambdaManagerIds.Controls.ToolBarSearchTextBox,
                PlaceholderText = "Search lambdas…",
            });
        }

        // The list contains five items, plus two more when search is enabled.
        return items;
    }

    /// <summary>
    /// The module itself is the recipient, which is what lets OnShutdown remove this handler with
    /// UnregisterAll.
    /// </summary>
    public override void OnInitialized(IServiceProvider serviceProvider)
    {
        Messenger.Register<RibbonOnActionMessage>(this, (_, msg) =>
        {
            // Ribbon actions for every other control id reach this handler too and are ignored.
            if (msg.ControlId == LambdaManagerIds.Controls.LambdaManagerButton)
            {
                Logger.LogDebug("Lambda Manager button clicked");
                ShowLibraryPane();
            }
        });
    }

    /// <summary>
    /// Opens the Lambdas tool in the Library pane. Failures are logged, not rethrown, so they do
    /// not escape the ribbon message handler.
    /// </summary>
    public void ShowLibraryPane()
    {
        if (_config is null)
        {
            return;
        }

        try
        {
            // The manager is resolved on each call rather than cached; when it is absent, a
            // warning is logged and nothing opens.
            var taskPaneManager = Services.GetService<ModuleTaskPaneManager>();
            if (taskPaneManager is null)
            {
                Logger.LogWarning("ModuleTaskPaneManager not available");
                return;
            }

            // The same pane id and ToolId used in ConfigureTaskPanes identify the tool to show.
            taskPaneManager.Show(_config.TargetPaneId, ToolId);
        }
        catch (Exception ex)
        {
            // Any exception, including one from the manager's Show, is logged here rather than
            // thrown into the messenger callback.
            Logger.LogError(ex, "Error showing Lambda Manager in pane");
        }
    }

    public override void OnShutdown()
    {
        // Removes every registration for this module, so ribbon clicks no longer reach
        // ShowLibraryPane after shutdown.
        Messenger.UnregisterAll(this);
    }
}
