/*
 * Declares an add-in module that describes itself as pressure transient analysis functions and
 * reports PO.PTA as its category.
 */
using System.Diagnostics.CodeAnalysis;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;
namespace Mimebex.PO.Module.Udf.Category.PTA;
[AppModule(Id = "Mimebex.Excel.Functions.Core.PTA", Name = "PTA Functions")]
public class PtaFunctionsModule(IAddinContext context) : FunctionModuleBase(context)
{
    public override ModuleDescriptor Describe()
        => new() { Description = "Pressure Transient Analysis functions." };
    /// <summary>
    /// Matches the PO.PTA prefix that every ExcelUDF name in the conversion, Horner and PD model
    /// classes begins with.
    /// </summary>
    protected override string Category => "PO.PTA";
}
