/*
 * Registers and adds the product feedback settings panel, but only when an IFeedbackConfiguration
 * service is present. ConfigureServices looks for that service type in the service collection and,
 * if it is found, registers the panel's view model as transient. Configure checks the service
 * provider for the same service; if it resolves, it adds the panel to the settings builder, and
 * otherwise it logs a warning and adds nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Linq;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Module.ProductFeedback.Contracts;
using Mimebex.XllExpress.Module.ProductFeedback.ViewModels;

namespace Mimebex.XllExpress.Module.ProductFeedback
{
    [AppModule(
        Id = "Mimebex.XllExpress.ProductFeedback",
        Name = "ProductFeedback"
    )]
    public class ProductFeedbackModule : ExcelModuleBase
    {
        public override ModuleDescriptor Describe()
            => new ModuleDescriptor
            {
                Description = "Product feedback settings panel — usage statistics opt-in."
            };

        public ProductFeedbackModule(IAddinContext context) : base(context)
        {
        }

        public override void ConfigureServices(IServiceCollection services)
        {
            // If no descriptor has this service type, All returns true and the method returns.
            // This includes an empty collection. The view model then stays unregistered.
            if (services.All(d => d.ServiceType != typeof(IFeedbackConfiguration)))
                return;
            services.AddTransient<ProductFeedbackSectionViewModel>();
        }

        public override void Configure(IExcelKernelBuilder builder)
        {
            // A null Services provider counts the same as a missing registration, because of the
            // null-conditional operator.
            if (Services?.GetService<IFeedbackConfiguration>() == null)
            {
                Logger.LogWarning(
                    "{Module}: IFeedbackConfiguration not registered in DI — skipping panel contribution. " +
                    "The Product Feedback panel will not appear in the Settings dialog.",
                    nameof(ProductFeedbackModule));
                return;
            }

            // The order value sets where this panel sits among the other settings panels.
            builder.Settings.AddPanel<ProductFeedbackSectionViewModel>(order: 95);
        }
    }
}
