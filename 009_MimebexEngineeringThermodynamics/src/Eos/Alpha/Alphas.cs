/*
 * Computes the temperature factor alpha of a cubic equation of state, one value per component,
 * together with its first and second temperature derivatives. All three classes use the same form,
 * alpha = (1 + m(1 − √Tr))², with Tr = T/Tc[i] and m a quadratic in the acentric factor ω; they
 * differ only in that polynomial's coefficients. Each method indexes omega in step with Tc, so
 * omega needs at least Tc.Length entries.
 */
using Mimebex.Engineering.Thermodynamics.Abstractions;

namespace Mimebex.Engineering.Thermodynamics.Eos.Alpha;

// ============================================================================
// Graboski-Daubert Alpha (Soave-Redlich-Kwong variant)
// ============================================================================

/// <summary>
/// Graboski-Daubert polynomial alpha function for use with SRK-like equations.
/// </summary>
public sealed class GraboskiDaubertAlpha : IAlphaFunction
{
    public string Name => "Graboski-Daubert";

    /// <summary>
    /// Each component's value is computed on its own, with nothing shared between components, so
    /// the result's order follows the order of Tc.
    /// </summary>
    public double[] Alpha(double T, double[] Tc, double[] omega)
    {
        int n = Tc.Length;
        double[] alpha = new double[n];
        for (int i = 0; i < n; i++)
        {
            double Tr = T / Tc[i];
            double w = omega[i];
            double m = 0.48508 + 1.55171 * w - 0.1561 * w * w;
            double sqrtTr = Math.Sqrt(Tr);
            // At Tr = 1 the bracket is 1, so alpha is exactly 1 whatever m is. With ω = 0 (m =
            // 0.48508) and Tr = 0.81, √Tr = 0.9 and alpha = 1.048508² ≈ 1.0994.
            alpha[i] = Math.Pow(1.0 + m * (1.0 - sqrtTr), 2);
        }
        return alpha;
    }

    public double[] DAlphaDT(double T, double[] Tc, double[] omega)
    {
        int n = Tc.Length;
        double[] dAlpha = new double[n];
        for (int i = 0; i < n; i++)
        {
            double sqrtTr = Math.Sqrt(T / Tc[i]);
            double w = omega[i];
            double m = 0.48508 + 1.55171 * w - 0.1561 * w * w;
            double term = 1.0 + m * (1.0 - sqrtTr);
            // By the chain rule d√Tr/dT = 1/(2√Tr·Tc), so 2·term·(−m)·1/(2√Tr·Tc) simplifies to
            // −m·term/(Tc·√Tr); at T = Tc this gives −m/Tc.
            dAlpha[i] = -m * term / (Tc[i] * sqrtTr);
        }
        return dAlpha;
    }

    public double[] D2AlphaDT2(double T, double[] Tc, double[] omega)
    {
        int n = Tc.Length;
        double[] d2Alpha = new double[n];
        for (int i = 0; i < n; i++)
        {
            double sqrtTr = Math.Sqrt(T / Tc[i]);
            double w = omega[i];
            double m = 0.48508 + 1.55171 * w - 0.1561 * w * w;
            double term = 1.0 + m * (1.0 - sqrtTr);
            // Differentiating the first derivative again and using Tc²·Tr = Tc·T gives m(m√Tr +
            // term)/(2√Tr·Tc·T); at T = Tc it reduces to m(m + 1)/(2Tc²).
            d2Alpha[i] = m * (m * sqrtTr + term) / (2.0 * sqrtTr * Tc[i] * T);
        }
        return d2Alpha;
    }
}

// ============================================================================
// Peng-Robinson Alpha
// ============================================================================

public sealed class PengRobinsonAlpha : IAlphaFunction
{
    public string Name => "Peng-Robinson";

    public double[] Alpha(double T, double[] Tc, double[] omega)
    {
        int n = Tc.Length;
        double[] alpha = new double[n];
        for (int i = 0; i < n; i++)
        {
            double Tr = T / Tc[i];
            double w = omega[i];
            // Same form as the Graboski-Daubert class; only the ω polynomial differs. For ω = 0, m
            // = 0.37464.
            double m = 0.37464 + 1.54226 * w - 0.26992 * w * w;
            double sqrtTr = Math.Sqrt(Tr);
            alpha[i] = Math.Pow(1.0 + m * (1.0 - sqrtTr), 2);
        }
        return alpha;
    }

    public double[] DAlphaDT(double T, double[] Tc, double[] omega)
    {
        int n = Tc.Length;
        double[] dAlpha = new double[n];
        for (int i = 0; i < n; i++)
        {
            double sqrtTr = Math.Sqrt(T / Tc[i]);
            double w = omega[i];
            double m = 0.37464 + 1.54226 * w - 0.26992 * w * w;
            double term = 1.0 + m * (1.0 - sqrtTr);
            dAlpha[i] = -m * term / (Tc[i] * sqrtTr);
        }
        return dAlpha;
    }

    public double[] D2AlphaDT2(double T, double[] Tc, double[] omega)
    {
        int n = Tc.Length;
        double[] d2Alpha = new double[n];
        for (int i = 0; i < n; i++)
        {
            double sqrtTr = Math.Sqrt(T / Tc[i]);
            double w = omega[i];
            // The coefficients of m must match those in Alpha, because both derivative formulas
            // are taken of that exact expression.
            double m = 0.37464 + 1.54226 * w - 0.26992 * w * w;
            double term = 1.0 + m * (1.0 - sqrtTr);
            d2Alpha[i] = m * (m * sqrtTr + term) / (2.0 * sqrtTr * Tc[i] * T);
        }
        return d2Alpha;
    }
}

// ============================================================================
// Soave Alpha (original Soave-Redlich-Kwong polynomial)
// ============================================================================

public sealed class SoaveAlpha : IAlphaFunction
{
    public string Name => "Soave";

    public double[] Alpha(double T, double[] Tc, double[] omega)
    {
        int n = Tc.Length;
        double[] alpha = new double[n];
        for (int i = 0; i < n; i++)
        {
            double Tr = T / Tc[i];
            double w = omega[i];
            // Original Soave polynomial coefficients: m = 0.480 + 1.574*ω − 0.176*ω²
            double m = 0.48 + 1.574 * w - 0.176 * w * w;
            double sqrtTr = Math.Sqrt(Tr);
            alpha[i] = Math.Pow(1.0 + m * (1.0 - sqrtTr), 2);
        }
        return alpha;
    }

    public double[] DAlphaDT(double T, double[] Tc, double[] omega)
    {
        int n = Tc.Length;
        double[] dAlpha = new double[n];
        for (int i = 0; i < n; i++)
        {
            double sqrtTr = Math.Sqrt(T / Tc[i]);
            double w = omega[i];
            // As in the other classes, this m has to repeat the polynomial in Alpha above, or the
            // derivative would no longer belong to the alpha being returned.
            double m = 0.48 + 1.574 * w - 0.176 * w * w;
            double term = 1.0 + m * (1.0 - sqrtTr);
            dAlpha[i] = -m * term / (Tc[i] * sqrtTr);
        }
        return dAlpha;
    }

    public double[] D2AlphaDT2(double T, double[] Tc, double[] omega)
    {
        int n = Tc.Length;
        double[] d2Alpha = new double[n];
        for (int i = 0; i < n; i++)
        {
            double sqrtTr = Math.Sqrt(T / Tc[i]);
            double w = omega[i];
            double m = 0.48 + 1.574 * w - 0.176 * w * w;
            double term = 1.0 + m * (1.0 - sqrtTr);
            d2Alpha[i] = m * (m * sqrtTr + term) / (2.0 * sqrtTr * Tc[i] * T);
        }
        // Each method returns a new array of Tc.Length values, so a caller can keep one result
        // across later calls.
        return d2Alpha;
    }
}
