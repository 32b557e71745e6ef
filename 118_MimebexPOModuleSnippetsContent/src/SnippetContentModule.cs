/*
 * Plugs snippet content into the add-in host as a module: it hands service registration to
 * AddPoSnippetContent and adds nothing during kernel configuration.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.ModuleExpress;
using Mimebex.PO.Content;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Snippets.Content;

[AppModule(Id = "Mimebex.PO.Snippets", Name = "Snippet Content")]
public sealed class SnippetContentModule : ExcelModuleBase
{
    public override ModuleDescriptor Describe() => new()
    {
        Description = "PO authored snippets (embedded catalog + downloadable pack) for the Insert Snippet button.",
    };

    public SnippetContentModule(IAddinContext context) : base(context) { }

    public override void ConfigureServices(IServiceCollection services)
        => services.AddPoSnippetContent();

    /// <summary>
    /// Leaves the kernel builder untouched, so the module's only contribution is its services.
    /// </summary>
    public override void Configure(IExcelKernelBuilder builder)
    {
    }
}
