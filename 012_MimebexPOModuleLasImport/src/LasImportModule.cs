namespace Mimebex.PO.Module.LasImport;

using CommunityToolkit.Mvvm.Messaging;

using Material.Icons;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Mimebex.ModuleExpress;
using Mimebex.Petro.Io.Las;
using Mimebex.PO.Module.LasImport.ViewModels;
using Mimebex.PO.Module.LasImport.Views;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.TaskPane;

[AppModule(Id = "Mimebex.LasImport", Name = "LAS Import", LoadOrder = 154)]
public class LasImportModule : ExcelModuleBase, ITaskPaneContributor
{
	/// <summary>
	/// Used by RegisterDockingTool and by the Show call, so the ribbon button finds the tool.
	/// </summary>
	private const string ToolId = "lasImport";

	public override ModuleDescriptor Describe() => new()
	{
		Description = "Imports LAS well log files into Excel"
	};

	public LasImportModule(IAddinContext context) : base(context)
	{
	}

	public override void ConfigureServices(IServiceCollection services)
	{
		services.AddSingleton<ILasFileReader, LasFileReaderAdapter>();
		// Transient, so each resolution by the tool's content factory gets its own view model.
		services.AddTransient<LasImportViewModel>();
	}

	public override void Configure(IExcelKernelBuilder builder)
	{
		var button = new RibbonButton("LasImportButton", "LAS Import")
		{
			Size = "large",
			ImageMso = "ImportTextFile",
			GetEnabled = "GetEnabled"
		};

		builder.Ribbon.AddButtonToGroup(
			"ToolsPanelGroup",
			button,
			RibbonPosition.After,
			"SimResultImportButton");
	}

	public void ConfigureTaskPanes(ITaskPaneBuilder builder)
	{
		// The Tools pane is shared with the other tool modules; a repeated registration is merged.
		builder.RegisterGroupedPane("Mimebex.Tools", "Tools", TaskPanePosition.Right, 600);

		builder.RegisterDockingTool(
			paneId: "Mimebex.Tools",
			toolId: ToolId,
			title: "LAS Import",
			viewFactory: () => new LasImportView(),
			viewModelFactory: sp => sp.GetRequiredService<LasImportViewModel>(),
			dockSide: ToolDockSide.Right,
			dockSize: null,
			imageMso: "ImportTextFile",
			order: 3,
			icon: PaneToolBarIcons.Get(MaterialIconKind.FileChart),
			description: "Import LAS well log files into Excel");
	}

	public override void OnInitialized(IServiceProvider serviceProvider)
	{
		Messenger.Register<RibbonOnActionMessage>(this, OnRibbonAction);
	}

	private void OnRibbonAction(object recipient, RibbonOnActionMessage message)
	{
		// Every ribbon action reaches this handler; only this module's button is handled.
		if (message.ControlId != "LasImportButton")
			return;

		ShowToolInToolsPane();
	}

	public void ShowToolInToolsPane()
	{
		// Runs from a ribbon message callback, so errors are logged rather than thrown.
		try
		{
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
			Logger.LogError(ex, "Error showing LAS Import in Tools pane");
		}
	}

	public override void OnShutdown()
	{
		// Drops the OnInitialized registration so ribbon clicks no longer reach this module.
		Messenger.UnregisterAll(this);
	}
}
