/*
 * Declares a feature rule for each add-in module and builds the feature catalog from those rules.
 * Rules maps a module type to its rule. All 40 entries are FeatureRules.Always, and they cover
 * exactly the 40 types that VelneBexAddIn.GetModuleTypes yields. Build passes a module list, these
 * rules and a catalog name to HostFeatureCatalogs.Build, and VelneBexAddIn.BuildFeatureCatalog
 * calls it during service configuration.
 */
using Mimebex.Features;
using Mimebex.PO.Module.Blueprints.Content;
using Mimebex.PO.Module.CaseGenerator;
using Mimebex.PO.Module.Functions.Content;
using Mimebex.PO.Module.Manifest;
using Mimebex.PO.Module.LasImport;
using Mimebex.PO.Module.Lambdas.Content;
using Mimebex.PO.Module.SimResultImport;
using Mimebex.PO.Module.Snippets.Content;
using Mimebex.PO.Module.Taxonomy.Content;
using Mimebex.PO.Module.Udf.Category.DCA;
using Mimebex.PO.Module.Udf.Category.EoS;
using Mimebex.PO.Module.Udf.Category.FA;
using Mimebex.PO.Module.Udf.Category.FPP;
using Mimebex.PO.Module.Udf.Category.Frac;
using Mimebex.PO.Module.Udf.Category.ESP;
using Mimebex.PO.Module.Udf.Category.IPR;
using Mimebex.PO.Module.Udf.Category.GL;
using Mimebex.PO.Module.Udf.Category.MBE;
using Mimebex.PO.Module.Udf.Category.PTA;
using Mimebex.PO.Module.Udf.Category.PVT;
using Mimebex.PO.Module.Udf.Category.RP;
using Mimebex.PO.Module.Udf.Category.SCAL;
using Mimebex.PO.Module.Udf.Category.SF;
using Mimebex.PO.Module.Udf.Category.Utilities;
using Mimebex.PO.Module.Udf.Category.VFP;
using Mimebex.PO.Module.Udf.Library;
using Mimebex.PO.Module.UnitConverter;
using Mimebex.XllExpress.Hosting;
using Mimebex.XllExpress.Module.About;
using Mimebex.XllExpress.Module.AddinSearch;
using Mimebex.XllExpress.Module.Blueprints;
using Mimebex.XllExpress.Module.ContentRefresh;
using Mimebex.XllExpress.Module.ExcelInterop;
using Mimebex.XllExpress.Module.Functions;
using Mimebex.XllExpress.Module.Lambdas;
using Mimebex.XllExpress.Module.Licensing;
using Mimebex.XllExpress.Module.ProductFeedback;
using Mimebex.XllExpress.Module.Settings;
using Mimebex.XllExpress.Module.Telemetry;
using Mimebex.XllExpress.Module.UdfRuntime;
using Mimebex.XllExpress.Module.Updates;

namespace Mimebex.PO.Addin;

public static class VelneBexFeatures
{
    /// <summary>
    /// The indexer-style initializer sets entries rather than adding them. A repeated type
    /// therefore silently keeps its last rule instead of throwing. Entry order has no effect on
    /// lookups by type, so the entries need not follow the order of GetModuleTypes.
    /// </summary>
    public static IReadOnlyDictionary<Type, IFeatureRule> Rules { get; } = new Dictionary<Type, IFeatureRule>
    {
        [typeof(LicensingModule)] = FeatureRules.Always,
        [typeof(SettingsModule)] = FeatureRules.Always,
        [typeof(AboutModule)] = FeatureRules.Always,
        [typeof(ProductFeedbackModule)] = FeatureRules.Always,
        [typeof(UpdatesModule)] = FeatureRules.Always,
        [typeof(PvtFunctionsModule)] = FeatureRules.Always,
        [typeof(DcaFunctionsModule)] = FeatureRules.Always,
        [typeof(EosFunctionsModule)] = FeatureRules.Always,
        [typeof(VfpFunctionsModule)] = FeatureRules.Always,
        [typeof(IprFunctionsModule)] = FeatureRules.Always,
        [typeof(PtaFunctionsModule)] = FeatureRules.Always,
        [typeof(ScalFunctionsModule)] = FeatureRules.Always,
        [typeof(UtilitiesFunctionsModule)] = FeatureRules.Always,
        [typeof(FppFunctionsModule)] = FeatureRules.Always,
        [typeof(MbeFunctionsModule)] = FeatureRules.Always,
        [typeof(EspFunctionsModule)] = FeatureRules.Always,
        [typeof(GlFunctionsModule)] = FeatureRules.Always,
        [typeof(FaFunctionsModule)] = FeatureRules.Always,
        [typeof(FracFunctionsModule)] = FeatureRules.Always,
        [typeof(RpFunctionsModule)] = FeatureRules.Always,
        [typeof(SfFunctionsModule)] = FeatureRules.Always,
        [typeof(UdfLibraryModule)] = FeatureRules.Always,
        [typeof(UnitConverterModule)] = FeatureRules.Always,
        [typeof(FunctionBrowserModule)] = FeatureRules.Always,
        [typeof(LambdaManagerModule)] = FeatureRules.Always,
        [typeof(BlueprintManagerModule)] = FeatureRules.Always,
        [typeof(SimResultImportModule)] = FeatureRules.Always,
        [typeof(LasImportModule)] = FeatureRules.Always,
        [typeof(CaseGeneratorModule)] = FeatureRules.Always,
        [typeof(TaxonomyContentModule)] = FeatureRules.Always,
        [typeof(SnippetContentModule)] = FeatureRules.Always,
        [typeof(BlueprintContentModule)] = FeatureRules.Always,
        [typeof(LambdaContentModule)] = FeatureRules.Always,
        [typeof(FunctionDocContentModule)] = FeatureRules.Always,
        [typeof(ManifestApiModule)] = FeatureRules.Always,
        [typeof(TelemetryModule)] = FeatureRules.Always,
        [typeof(ExcelInteropModule)] = FeatureRules.Always,
        [typeof(UdfRuntimeModule)] = FeatureRules.Always,
        [typeof(AddinSearchModule)] = FeatureRules.Always,
        [typeof(ContentRefreshModule)] = FeatureRules.Always
    };

    public static IFeatureCatalog Build(IEnumerable<Type> moduleTypes)
    {
        // The string is passed as the catalog name. Nothing here checks moduleTypes against Rules,
        // so any mismatch between the two lists is handled by HostFeatureCatalogs.Build.
        return HostFeatureCatalogs.Build(moduleTypes, Rules, "VelneBexFeatures");
    }
}
