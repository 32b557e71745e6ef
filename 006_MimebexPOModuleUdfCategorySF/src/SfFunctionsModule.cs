/*
 * Registers the surface-facilities function module with the add-in host. The primary constructor
 * hands the add-in context to FunctionModuleBase. Category reports the PO.SF prefix that begins
 * every function name in the pipeline and choke classes, and Describe returns a fixed text summary
 * of both groups.
 */
using System.ComponentModel;
using Mimebex.Excel.Functions.Core;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.SF;

/// <summary>
/// SF (Surface Facilities) functions module aggregating sub-functions.
/// </summary>
[AppModule(Id = "Mimebex.Excel.Functions.Core.SF", Name = "Surface Facilities Functions")]
public class SfFunctionsModule(IAddinContext context) : FunctionModuleBase(context)
{
    private const string MyFunctionCategory = "PO.SF";

    protected override string Category => MyFunctionCategory;

    public override ModuleDescriptor Describe()
    {
        return new ModuleDescriptor
        {
            Description = "Surface Facilities functions - SF.CH (Choke: Gilbert, Sachdeva, Gas/Liquid) and SF.PL (Pipeline: Weymouth, Panhandle, Darcy-Weisbach)."
        };
    }
}
