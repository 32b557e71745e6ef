/*
 * Plugs the PO function-doc content into the add-in host as an app module, registering its
 * services in ConfigureServices and adding no Excel kernel setup.
 */
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.PO.Content;
using Microsoft.Extensions.DependencyInjection;

namespace Mimebex.PO.Module.Functions.Content;

[AppModule(Id = "Mimebex.PO.FunctionDocs", Name = "Function Docs Content")]
public sealed class FunctionDocContentModule : ExcelModuleBase
{
    public override ModuleDescriptor Describe() => new()
    {
        Description = "PO function-doc source stack (API cache + embedded catalog + UDF metadata) for the Function Browser",
    };

    public FunctionDocContentModule(IAddinContext context) : base(context) { }

    public override void ConfigureServices(IServiceCollection services)
    {
        // All of the module's service registrations come from this one call.
        ServiceCollectionExtensions.AddPoFunctionDocContent(services);
    }

    /// <summary>
    /// Left empty, so the module adds only services to the host.
    /// </summary>
    public override void Configure(IExcelKernelBuilder builder)
    {
    }
}
