/*
 * Registers the Case Generator tool with the Excel add-in host. It adds services for the view
 * model, a ribbon button in the Tools group, and a docking tool inside the shared Tools task pane.
 * A ribbon click arrives as a RibbonOnActionMessage through the messenger subscription made in
 * OnInitialized. OnRibbonAction filters it by control id and asks the ModuleTaskPaneManager to
 * show the tool. OnShutdown removes that subscription.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.PO.Module.CaseGenerator.ViewModels;
using Mimebex.PO.Module.CaseGenerator.Views;
using Mimebex.ModuleExpress;
using Mimebex.Excel.Core;
using Mimebex.ModuleExpress.Abstractions;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.TaskPane;
using Material.Icons;

namespace Mimebex.PO.Module.CaseGenerator
{
    [AppModule(Id = "Mimebex.CaseGenerator", Name = "Case Generator", LoadOrder = 153)]
    public class CaseGeneratorModule : ExcelModuleBase, ITaskPaneContributor
    {
        /// <summary>
        /// ToolId links the docking registration to the Show call in ShowToolInToolsPane, so both
        /// must use the same value for Show to find the registered tool.
        /// </summary>
        private const string ToolId = "caseGenerator";

        public override ModuleDescriptor Describe() => new ModuleDescriptor
        {
            Description = "Generate text files based on templates using Excel data"
        };

        public CaseGeneratorModule(IAddinContext context) : base(context)
        {
        }

        public override void ConfigureServices(IServiceCollection services)
        {
            // What the view model's base takes; the program offers no menu items or preferences yet.
            services.AddSingleton<IMenuItems, ToolOptions>();
            // These are two separate singleton registrations, so the container builds its own
            // ToolOptions instance for IMenuItems and another for IPreferences.
            services.AddSingleton<IPreferences, ToolOptions>();
            // Transient, so each resolve builds a new view model; the factory lambda given to
            // RegisterDockingTool does that resolve.
            services.AddTransient<CaseGeneratorViewModel>();
        }

        public override void Configure(IExcelKernelBuilder builder)
        {
            // Add a ribbon button to ToolsPanelGroup that opens this tool on the Tools task pane.
            var caseGeneratorButton = new RibbonButton("CaseGeneratorButton", "Case Generator")
            {
                ImageMso = "TemplateChange",
                Size = "large",
                GetEnabled = "GetEnabled"
            };
            // The id "CaseGeneratorButton" is the one OnRibbonAction matches, and the button is
            // placed after "UnitConverterPaneButton" in the group.
            builder.Ribbon.AddButtonToGroup("ToolsPanelGroup", caseGeneratorButton, RibbonPosition.After, "UnitConverterPaneButton");
        }

        public void ConfigureTaskPanes(ITaskPaneBuilder builder)
        {
            // The group id "Mimebex.Tools" is shared by the docking tool registration and by
            // ShowToolInToolsPane, so all three must stay in step.
            builder.RegisterGroupedPane(
                "Mimebex.Tools",
                "Tools",
                TaskPanePosition.Right,
                600,
                new[] { typeof(ActiproSoftware.Windows.Controls.AnimatedExpander) });

            // The view is created directly with new, while its view model comes from the container
            // via the CaseGeneratorViewModel registration in ConfigureServices.
            builder.RegisterDockingTool(
                "Mimebex.Tools",
                ToolId,
                "Case Generator",
                () => new CaseGeneratorView(),
                sp => sp.GetRequiredService<CaseGeneratorViewModel>(),
                ToolDockSide.Right,
                null,
                "TemplateChange",
                1,
                PaneToolBarIcons.Get((MaterialIconKind)2105),
                "Generate text files based on templates using Excel data",
                null);
        }

        public override void OnInitialized(IServiceProvider serviceProvider)
        {
            // Every RibbonOnActionMessage reaches this handler, not only those from this module's
            // button, so the handler does the filtering.
            Messenger.Register<RibbonOnActionMessage>(this, OnRibbonAction);
        }

        private void OnRibbonAction(object recipient, RibbonOnActionMessage message)
        {
            // Buttons of other modules raise the same message type, so any other control id is
            // ignored here.
            if (message.ControlId != "CaseGeneratorButton") return;
            ShowToolInToolsPane();

        }

        public void ShowToolInToolsPane()
        {
            try
            {
                // GetService returns null when the manager is not registered, so the pattern match
                // fails and a warning is logged instead of an exception being thrown.
                if (Services.GetService<ModuleTaskPaneManager>() is not ModuleTaskPaneManager taskPaneManager)
                {
                    Logger.LogWarning("ModuleTaskPaneManager not available");
                    return;
                }

                taskPaneManager.Show("Mimebex.Tools", ToolId);
            }
            catch (Exception ex)
            {
                // All exceptions are caught and logged, so a failure to show the pane does not
                // escape the ribbon message handler.
                Logger.LogError(ex, "Error showing Case Generator in Tools pane");
            }
        }

        public override void OnShutdown()
        {
            // Removes the subscription made in OnInitialized, so no more ribbon messages are
            // delivered to this module after shutdown.
            Messenger.UnregisterAll(this);
        }
    }
}
