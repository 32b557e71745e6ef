/*
 * Registers the MBE spreadsheet functions as an add-in module under the category "PO.MBE", which
 * is the prefix of every UnicodeName in the function classes here.
 */
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.MBE;

/// <summary>
/// UDF module for Material Balance Equation functions.
/// </summary>
[AppModule(Id = "Mimebex.Excel.Functions.Core.MBE", Name = "MBE Functions")]
public class MbeFunctionsModule : FunctionModuleBase
{
    public override ModuleDescriptor Describe()
    {
        return new ModuleDescriptor
        {
            Description = "Material Balance Equation functions for reservoir analysis."
        };
    }

    /// <summary>
    /// The context goes straight to FunctionModuleBase; the module stores nothing of its own.
    /// </summary>
    public MbeFunctionsModule(IAddinContext context) : base(context) { }
    protected override string Category => "PO.MBE";
}
