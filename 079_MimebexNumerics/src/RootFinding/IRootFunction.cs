namespace Mimebex.Numerics.RootFinding;

/// <summary>
/// Function of one variable, evaluated at a candidate point.
/// </summary>
internal interface IRootFunction
{
    /// <summary>
    /// Returns f(x); a root is an x where this value is zero.
    /// </summary>
    double At(double x);
}
