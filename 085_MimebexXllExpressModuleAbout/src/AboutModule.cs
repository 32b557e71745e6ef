/*
 * Adds an About panel to the Settings dialog only when the host supplies an IAboutConfiguration.
 * ConfigureServices registers the panel's view model only if that configuration is already in the
 * collection. Configure then checks the built services again and either adds the panel or logs a
 * warning and adds nothing.
 */
using System.Linq;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.Module.About.Contracts;

namespace Mimebex.XllExpress.Module.About;

[AppModule(Id = "Mimebex.XllExpress.About", Name = "About")]
public class AboutModule : ExcelModuleBase
{
    public override ModuleDescriptor Describe()
        => new() { Description = "About settings panel — displays host-supplied product info." };

    public AboutModule(IAddinContext context) : base(context) { }


    public override void ConfigureServices(IServiceCollection services)
    {
        // Only registrations made before this call are seen, so the host must register
        // IAboutConfiguration first.
        if (services.All(d => d.ServiceType != typeof(IAboutConfiguration)))
        {
            return;
        }

        services.AddTransient<ViewModels.AboutSectionViewModel>();
    }

    public override void Configure(IExcelKernelBuilder builder)
    {
        if (this.Services?.GetService<IAboutConfiguration>() is null)
        {
            this.Logger.LogWarning(
                "{Module}: IAboutConfiguration not registered in DI — skipping panel contribution. "
                + "The About panel will not appear in the Settings dialog.", nameof(AboutModule));
            return;
        }

        builder.Settings.AddPanel<ViewModels.AboutSectionViewModel>(
            order: 90);
    }
}
