using Microsoft.Extensions.DependencyInjection;
using Mimebex.ModuleExpress;
using Mimebex.PO.Content;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Taxonomy.Content;

/// <summary>
/// Browse taxonomy + catalog module: embedded catalog and downloadable
/// copy for the catalog panes. No XLL surface.
/// </summary>
[AppModule(Id = "Mimebex.PO.Taxonomy", Name = "Taxonomy Content")]
public sealed class TaxonomyContentModule(IAddinContext context) : ExcelModuleBase(context)
{
    /// <summary>
    /// Only the description is set; every other descriptor member keeps its default value.
    /// </summary>
    public override ModuleDescriptor Describe() => new()
    {
        Description = "PO browse taxonomy (embedded catalog + downloadable copy) for the catalog panes."
    };

    /// <summary>
    /// All of this module's services come from this single extension call; nothing else is added to
    /// the container here.
    /// </summary>
    public override void ConfigureServices(IServiceCollection services) =>
        services.AddPoTaxonomyContent();

    public override void Configure(IExcelKernelBuilder builder)
    {
        // Browse taxonomy has no XLL surface: nothing is registered with the kernel.
    }
}
