/*
 * Registers the COM-backed workbook engine factory and the spreadsheet workspace service as
 * singletons. One overload takes a factory that builds the Excel application accessor; the other
 * takes an ExcelApplicationLookup delegate.
 */
using System;
using Mimebex.Excel.Interop;
using Mimebex.Excel.Interop.Services;
using Mimebex.Excel.Operations;
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop
{
    public static class ExcelServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the COM spreadsheet workspace service. Callers supply the lookup that
        /// resolves a <see cref="Microsoft.Office.Interop.Excel.Application"/> for this add-in.
        /// </summary>
        public static IServiceCollection AddExcelDnaSpreadsheet(
            this IServiceCollection services,
            Func<IServiceProvider, IExcelApplicationAccessor> accessor)
        {
            // The accessor factory is called only when this singleton is first resolved, and the
            // resulting engine factory is then shared.
            services.AddSingleton<IWorkbookEngineFactory>(sp => new ComWorkbookEngineFactory(accessor(sp)));
            services.AddSingleton<ISpreadsheetWorkspaceService>(sp => new SpreadsheetWorkspaceService(sp.GetRequiredService<IWorkbookEngineFactory>()));
            return services;
        }

        /// <summary>
        /// Wraps the lookup in a DelegateExcelApplicationAccessor; the service provider argument is
        /// ignored.
        /// </summary>
        public static IServiceCollection AddExcelDnaSpreadsheet(
            this IServiceCollection services,
            ExcelApplicationLookup getApplication)
            => AddExcelDnaSpreadsheet(services, _ => new DelegateExcelApplicationAccessor(getApplication));
    }
}
