namespace Mimebex.Engineering.Thermodynamics.Models;

// The cubic equation of state family: P = RT/(v-b) - a(T)/(v*v + u*b*v + w*b*b).
// An equation is a readonly struct of its u/w constants and its Omega coefficients;
// the named presets are the common equations.
public readonly record struct CubicEquation(string Name, double U, double W, double OmegaA, double OmegaB)
{
    // Peng and Robinson, 1976. Eq. 3-29, Eq. 3-55, Exhibit 3-3
    public static readonly CubicEquation PengRobinson = new("Peng-Robinson", 2.0, -1.0, 0.45724, 0.07780);

    // Soave, 1972, and Poling, 2001
    public static readonly CubicEquation SRK = new("Soave-Redlich-Kwong", 1.0, 0.0, 0.42748, 0.08664);

    // Equations 3-20 and 3-21
    public static readonly CubicEquation VanDerWaals = new("Van der Waals", 0.0, 0.0, 0.421875, 0.125);

    /// <summary>
    /// Sqrt(u*u-4.0*w), the square root of the discriminant; non-negative for the preset equations.
    /// </summary>
    public double SqrtDiscriminant => double.Sqrt(U * U - (4.0 * W));

    // Exhibit 3-2
    public double Delta1 => (U + SqrtDiscriminant) / 2.0;

    // Exhibit 3-2
    public double Delta2 => (U - SqrtDiscriminant) / 2.0;
}
