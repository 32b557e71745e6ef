/*
 * Adds a ribbon button and a docking tool in a shared Tools task pane, and opens that tool when
 * the button is clicked. ConfigureServices registers the results reader factory and the view
 * model. Configure places the button, and ConfigureTaskPanes registers the pane and the tool,
 * whose view model comes from the service provider. OnInitialized subscribes to ribbon messages,
 * and OnShutdown removes that subscription.
 */
namespace Mimebex.PO.Module.SimResultImport;

using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids;

using CommunityToolkit.Mvvm.Messaging;

using Material.Icons;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Mimebex.ModuleExpress;
using Mimebex.PO.Module.SimResultImport.Simulation;
using Mimebex.PO.Module.SimResultImport.ViewModels;
using Mimebex.PO.Module.SimResultImport.Views;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.TaskPane;

[AppModule(Id = "Mimebex.SimResultImport", Name = "Simulation Results Import", LoadOrder = 152)]
public class SimResultImportModule : ExcelModuleBase, ITaskPaneContributor
{
	/// <summary>
	/// The tool registration and the Show call both use this value, so they must match for the tool
	/// to open.
	/// </summary>
	private const string ToolId = "simResultImport";

	public override ModuleDescriptor Describe() => new()
	{
		Description = "Imports simulation results into Excel — Eclipse summary and CMG .sr3"
	};

	public SimResultImportModule(IAddinContext context) : base(context)
	{
	}

	public override void ConfigureServices(IServiceCollection services)
	{
		services.AddSingleton<ISimulationResultsReaderFactory, SimulationResultsReaderFactory>();
		// Transient means each resolution by the tool's viewModelFactory creates a new view model.
		services.AddTransient<SimResultImportViewModel>();
	}

	public override void Configure(IExcelKernelBuilder builder)
	{
		var button = new RibbonButton("SimResultImportButton", "Simulation Results Import")
		{
			Size = "large",
			ImageMso = "ImportSavedImports",
			GetEnabled = "GetEnabled"
		};

		builder.Ribbon.AddButtonToGroup(
			"ToolsPanelGroup",
			button,
			RibbonPosition.After,
			"CaseGeneratorButton");
	}

	public void ConfigureTaskPanes(ITaskPaneBuilder builder)
	{
		// The pane id "Mimebex.Tools" must match the paneId used for the tool and the id passed to
		// Show.
		builder.RegisterGroupedPane(
			"Mimebex.Tools", "Tools", TaskPanePosition.Top, 600,
			new[] { typeof(TreeListView), typeof(AnimatedExpander) });

		builder.RegisterDockingTool(
			paneId: "Mimebex.Tools",
			toolId: ToolId,
			title: "Simulation Results Import",
			viewFactory: () => new SimResultImportView(),
			viewModelFactory: sp => sp.GetRequiredService<SimResultImportViewModel>(),
			dockSide: ToolDockSide.Left,
			null,
			"ImportSavedImports",
			order: 2,
			icon: PaneToolBarIcons.Get(MaterialIconKind.ImportExport),
			description: "Import simulation results into Excel (Eclipse, CMG)");
	}

	public override void OnInitialized(IServiceProvider serviceProvider)
	{
		Messenger.Register<RibbonOnActionMessage>(this, OnRibbonAction);
	}

	private void OnRibbonAction(object recipient, RibbonOnActionMessage message)
	{
		// Every ribbon action reaches this handler, so only clicks on this button's id go on to
		// open the tool.
		if (message.ControlId != "SimResultImportButton")
			return;

		ShowToolInToolsPane();
	}

	public void ShowToolInToolsPane()
	{
		try
		{
			// GetService returns null when nothing is registered, which the check below logs as a
			// warning.
			var manager = Services.GetService<ModuleTaskPaneManager>();
			if (manager is null)
			{
				Logger.LogWarning("ModuleTaskPaneManager not available");
				return;
			}

			manager.Show("Mimebex.Tools", ToolId);
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Error showing Simulation Results Import in Tools pane");
		}
	}

	public override void OnShutdown()
	{
		// This removes the handler added in OnInitialized, so a shut-down module no longer
		// receives ribbon messages.
		Messenger.UnregisterAll(this);
	}
}
