namespace Mimebex.Numerics.RootFinding;

/// <summary>
/// Internal fixed-point function g(x), evaluated at x.
/// </summary>
internal interface IFixedPointFunction
{
    /// <summary>
    /// Returns g(x); a fixed point is an x where At(x) equals x.
    /// </summary>
    double At(double x);
}
