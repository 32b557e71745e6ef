using Microsoft.Extensions.DependencyInjection;

using Mimebex.AddinSearch;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.XllExpress.Module.AddinSearch;

/// <summary>
/// Module-Express module that exposes a unified Lucene search over the function-doc,
/// blueprint, and lambda repositories registered by other modules in the same XLL.
/// </summary>
[AppModule(Id = "Mimebex.XllExpress.AddinSearch", Name = "Add-in Search")]
public sealed class AddinSearchModule : ExcelModuleBase
{
    /// <inheritdoc />
    public override ModuleDescriptor Describe() => new()
    {
        Description = "Unified Lucene search over the registered function-doc, blueprint, and lambda repositories.",
    };

    /// <summary>
    /// Initializes a new instance bound to the host-supplied add-in context.
    /// </summary>
    /// <param name="context">Runtime context describing the host and catalogs.</param>
    public AddinSearchModule(IAddinContext context)
        : base(context)
    {
    }

    /// <inheritdoc />
    public override void ConfigureServices(IServiceCollection services)
        => services.AddAddinSearch();

    /// <inheritdoc />
    public override void Configure(IExcelKernelBuilder builder)
    {
    }
}
