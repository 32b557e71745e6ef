/*
 * Registers the services that give the add-in a live Excel COM application, spreadsheet read and
 * write services, a LAMBDA installer and a WPF UI dispatcher, all as singletons; the kernel
 * builder gets nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Services;
using Mimebex.Excel.Core;
using Mimebex.Excel.Interop;
using Microsoft.Office.Interop.Excel;
using Mimebex.Excel.Interop.Services;
using Mimebex.ModuleExpress;

namespace Mimebex.XllExpress.Module.ExcelInterop;

[AppModule(Id = "Mimebex.XllExpress.HostServices.ExcelInterop", Name = "Excel Interop", LoadOrder = 10)]
public sealed class ExcelInteropModule : ExcelModuleBase
{
    public override ModuleDescriptor Describe()
        => new ModuleDescriptor
        {
            Description = "Live-Excel COM application provider, spreadsheet read/write services, and the WPF UI dispatcher.",
        };

    public ExcelInteropModule(IAddinContext context) : base(context) { }

    public override void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IExcelApplicationProvider, ExcelDnaApplicationProvider>();

        // The provider is resolved inside the delegate, so it is fetched only when the lookup
        // calls it. Casting through object lets the result become the interop Application type,
        // and the cast throws if the object is not one.
        services.AddSingleton<IExcelApplicationAccessor>(sp =>
            new DelegateExcelApplicationAccessor(
                new ExcelApplicationLookup(
                    () => (Application)(object)sp.GetRequiredService<IExcelApplicationProvider>().GetApplication())));
        // Spreadsheet services reach Excel through the accessor registered above.
        services.AddExcelDnaSpreadsheet(sp => sp.GetRequiredService<IExcelApplicationAccessor>());
        // The lambda manager installs its LAMBDA names through the same Excel.
        services.AddSingleton<ILambdaInstaller, ExcelLambdaInstaller>();

        services.AddSingleton<IUIDispatcher, WpfUIDispatcher>();
    }

    /// <summary>
    /// This module adds nothing to the kernel builder.
    /// </summary>
    public override void Configure(IExcelKernelBuilder builder)
    {
    }
}
