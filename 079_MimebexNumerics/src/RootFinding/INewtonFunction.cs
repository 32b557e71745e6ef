namespace Mimebex.Numerics.RootFinding;

/// <summary>
/// Internal function of one variable that also knows its own derivative.
/// </summary>
internal interface INewtonFunction
{
    /// <summary>
    /// At gives f(x) and DerivativeAt gives f'(x) at the same x.
    /// </summary>
    double At(double x);
    double DerivativeAt(double x);
}
