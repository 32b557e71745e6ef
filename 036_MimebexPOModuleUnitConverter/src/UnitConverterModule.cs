using System;
using CommunityToolkit.Mvvm.Messaging;
using Material.Icons;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.ModuleExpress;
using Mimebex.PO.Module.UnitConverter.Services;
using Mimebex.PO.Module.UnitConverter.ViewModels;
using Mimebex.PO.Module.UnitConverter.Views;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.PO.Module.UnitConverter
{
    [AppModule(Id = "Mimebex.UnitConverter", Name = "Unit Converter", LoadOrder = 151)]
    public class UnitConverterModule : ExcelModuleBase, ITaskPaneContributor
    {
        /// <summary>
        /// The serialization id UnitConverterPaneViewModel gives its tool, and the id shown in the
        /// Tools pane.
        /// </summary>
        private const string ToolId = "unitConverter";

        /// <summary>
        /// The Case Generator button is placed after this id, so it must stay in step with it.
        /// </summary>
        private const string ButtonId = "UnitConverterPaneButton";

        public override ModuleDescriptor Describe() => new ModuleDescriptor
        {
            Description = "Convert values between units and write them into the workbook"
        };

        public UnitConverterModule(IAddinContext context) : base(context)
        {
        }

        public override void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IUnitProvider, UnitConverterProvider>();
            services.AddSingleton<IClipboardService, WpfClipboardService>();
            // Needs the IExcelApplicationProvider that the Excel Interop module registers.
            services.AddSingleton<IUnitConverterExcelOps, ExcelUnitConverterOps>();
            // Transient, so each tool view gets its own view model.
            services.AddTransient<UnitConverterPaneViewModel>();
        }

        public override void Configure(IExcelKernelBuilder builder)
        {
            var unitConverterButton = new RibbonButton(ButtonId, "Unit Converter")
            {
                Size = "large",
                GetEnabled = "GetEnabled"
            };
            // First button of the Tools group; the other tools are placed after it.
            builder.Ribbon.AddButtonToGroup("ToolsPanelGroup", unitConverterButton, RibbonPosition.AtStart);
        }

        public void ConfigureTaskPanes(ITaskPaneBuilder builder)
        {
            // The Tools pane is shared with the other tool modules; a repeated registration is merged.
            builder.RegisterGroupedPane("Mimebex.Tools", "Tools", TaskPanePosition.Right, 600);

            builder.RegisterDockingTool(
                paneId: "Mimebex.Tools",
                toolId: ToolId,
                title: "Unit Converter",
                viewFactory: () => new UnitConverterPaneView(),
                viewModelFactory: sp => sp.GetRequiredService<UnitConverterPaneViewModel>(),
                dockSide: ToolDockSide.Right,
                dockSize: null,
                imageMso: null,
                order: 0,
                icon: PaneToolBarIcons.Get(MaterialIconKind.SwapHorizontal),
                description: "Convert values between units");
        }

        public override void OnInitialized(IServiceProvider serviceProvider)
        {
            Messenger.Register<RibbonOnActionMessage>(this, OnRibbonAction);
        }

        private void OnRibbonAction(object recipient, RibbonOnActionMessage message)
        {
            // Every ribbon action arrives here, so only this module's button is handled.
            if (message.ControlId != ButtonId) return;
            ShowToolInToolsPane();
        }

        public void ShowToolInToolsPane()
        {
            try
            {
                if (Services.GetService<ModuleTaskPaneManager>() is not ModuleTaskPaneManager taskPaneManager)
                {
                    Logger.LogWarning("ModuleTaskPaneManager not available");
                    return;
                }

                taskPaneManager.Show("Mimebex.Tools", ToolId);
            }
            catch (Exception ex)
            {
                // Logged and swallowed so it does not leave the ribbon message handler.
                Logger.LogError(ex, "Error showing Unit Converter in Tools pane");
            }
        }

        public override void OnShutdown()
        {
            Messenger.UnregisterAll(this);
        }
    }
}
