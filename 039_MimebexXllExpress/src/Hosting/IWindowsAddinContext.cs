using ExcelDna.Integration.CustomUI;

using Microsoft.Office.Interop.Excel;

using Mimebex.ModuleExpress;
using Mimebex.Logging;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.XllExpress.Hosting
{
    /// <summary>
    /// Addin context type for Windows resources (like WPF.)
    /// </summary>
    public interface IWindowsAddinContext : IAddinContext
    {
        /// <summary>
        /// A reference to the module manager.
        /// </summary>
        public ModuleManager ModuleManager { get; }

        /// <summary>
        /// The Excel ribbon UI reference. This can be used to invalidate the ribbon controls if changes to a property happen outside of Excels normal ribbon refresh.
        /// </summary>
        public IRibbonUI? RibbonUI { get; set; }

        /// <summary>
        /// The default Excel ribbon.
        /// </summary>
        public ModularExcelRibbon? Ribbon { get; set; }
    }
}
