namespace Mimebex.Numerics.Interpolation;

/// <summary>
/// Represents a fitted interpolation model. Evaluates values, derivatives, and antiderivatives.
/// </summary>
public interface IInterpolation
{
    /// <summary>Interpolated value at the specified point.</summary>
    double Interpolate(double t);

    /// <summary>First derivative at the specified point.</summary>
    double Differentiate(double t);

    /// <summary>Integral from the start of the model's domain to point t.</summary>
    double Integrate(double t);
}
