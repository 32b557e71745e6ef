/*
 * Holds the worksheet names of the utility functions as constants. They must be const because
 * attribute arguments such as UnicodeName accept only constant values. Changing a value renames
 * the function in Excel, so formulas that use the old name stop resolving.
 */
namespace Mimebex.PO.Module.Udf.Category.Utilities;

public static class UtilityFunctionNames
{
    // Unit conversion
    public const string UnitConverter         = "PO.UnitConverter";

    // Cubic spline family
    public const string CubicInterp           = "PO.Spline.Cubic.Interp";
    public const string CubicDiff             = "PO.Spline.Cubic.Diff";
    public const string CubicInteg            = "PO.Spline.Cubic.Integ";
    public const string CubicIntegT1T2        = "PO.Spline.Cubic.IntegT1T2";
    public const string CubicIntersect        = "PO.Spline.Cubic.Intersect";
    public const string CubicIntersectAll     = "PO.Spline.Cubic.Intersect.All";

    // Linear spline family
    public const string LinearInterp          = "PO.Spline.Linear.Interp";
    /// <summary>
    /// The linear names mirror the cubic ones suffix for suffix, so each linear name has a cubic
    /// name with the same ending, including Intersect.All.
    /// </summary>
    public const string LinearDiff            = "PO.Spline.Linear.Diff";
    public const string LinearInteg           = "PO.Spline.Linear.Integ";
    public const string LinearIntegT1T2       = "PO.Spline.Linear.IntegT1T2";
    public const string LinearIntersect       = "PO.Spline.Linear.Intersect";
    public const string LinearIntersectAll    = "PO.Spline.Linear.Intersect.All";

    // Proximal (nearest-value) interpolation
    public const string ProximalInterp        = "PO.Spline.Proximal.Interp";

    // Step interpolation
    public const string StepInterp            = "PO.Spline.Step.Interp";

    // Mathematical special functions
    public const string MathEi                = "PO.Math.Ei";

    // Data difference function
    public const string MathDataDiff          = "PO.Math.DataDiff";
}
