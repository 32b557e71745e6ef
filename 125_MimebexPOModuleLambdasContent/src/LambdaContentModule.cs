/*
 * Plugs lambda content into the add-in host as a module: the attribute identifies it, Describe
 * supplies its description, and ConfigureServices adds two service registrations to the host's
 * container.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.ModuleExpress;
using Mimebex.PO.Content;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Lambdas.Content;

[AppModule(Id = "Mimebex.PO.Lambdas", Name = "Lambda Content")]
public sealed class LambdaContentModule : ExcelModuleBase
{
    public override ModuleDescriptor Describe() => new()
    {
        Description = "PO LAMBDA source stack (API cache + embedded catalog) for the Lambda Manager",
    };

    /// <summary>
    /// The host context is passed unchanged to the base class.
    /// </summary>
    public LambdaContentModule(IAddinContext context) : base(context) { }

    public override void ConfigureServices(IServiceCollection services)
    {
        services.AddPoLambdaContent();
        services.AddPoSnapshotInsert();
    }

    public override void Configure(IExcelKernelBuilder builder) { }
}
