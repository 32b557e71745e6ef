/*
 * Plugs PO blueprint content into the add-in host by describing itself, passing the add-in context
 * to the base class and registering blueprint content and snapshot insert services.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.ModuleExpress;
using Mimebex.PO.Content;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Blueprints.Content;

/// <summary>Registers the PO blueprint content services and snapshot insert.</summary>
[AppModule(Id = "Mimebex.PO.Blueprints", Name = "Blueprint Content")]
public sealed class BlueprintContentModule : ExcelModuleBase
{
    public override ModuleDescriptor Describe() => new()
    {
        Description = "PO blueprint source stack (API cache + embedded catalog) for the Blueprint Manager",
    };

    public BlueprintContentModule(IAddinContext context)
        : base(context)
    {
    }

    public override void ConfigureServices(IServiceCollection services)
    {
        services.AddPoBlueprintContent();
        services.AddPoSnapshotInsert();
    }

    /// <summary>
    /// Left empty, so the module adds services only and changes nothing on the kernel builder.
    /// </summary>
    public override void Configure(IExcelKernelBuilder builder)
    {
    }
}
