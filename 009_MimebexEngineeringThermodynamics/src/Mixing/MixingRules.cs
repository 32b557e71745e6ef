using System;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Mixing;

#region Documentation
/// <summary>
///     Mixing-rule kernels independent of the mixing-rule contract.
/// </summary>
#endregion
public static class MixingRules {
    #region Documentation
    /// <summary>
    ///     Gets the quadratic mixing shape: <c>Σᵢ Σⱼ yᵢ yⱼ Q[i,j]</c>.
    /// </summary>
    #endregion
    public static double QuadraticMixing(double[] y, double[,] Q) {
        // Sums the full matrix without assuming symmetry, so an asymmetric Q acts as its symmetric
        // part (Q[i,j] + Q[j,i])/2. y sets n; Q must be at least n×n.
        int n = y.Length;
        double sum = 0.0;
        for (int i = 0; i < n; i++) {
            for (int j = 0; j < n; j++) {
                sum += y[i] * y[j] * Q[i, j];
            }
        }

        return sum;
    }

    #region Documentation
    /// <summary>
    ///     Gets the geometric-interaction mixing shape <c>Σᵢ Σⱼ yᵢ yⱼ √(Qᵢ Qⱼ) (1 − kᵢⱼ)</c>; passing
    ///     <c>null</c> as <paramref name="k" /> reduces to <c>(Σᵢ yᵢ √Qᵢ)²</c>.
    /// </summary>
    #endregion
    public static double GeometricInteractionMixing(double[] y, double[] Q, double[,]? k = null) {
        // Only k[i, j] with j > i is read, so the diagonal counts as zero. Example: y = (0.5,
        // 0.5), Q = (1, 4) gives 2.25 without k and 2.15 with k₁₂ = 0.1. A negative Q entry gives
        // NaN through Math.Sqrt.
        int n = y.Length;
        if (k is null) {
            double root = 0.0;
            for (int i = 0; i < n; i++) {
                root += y[i] * Math.Sqrt(Q[i]);
            }

            return root * root;
        }

        double sum = 0.0;
        for (int i = 0; i < n; i++) {
            sum += y[i] * y[i] * Q[i];
            for (int j = i + 1; j < n; j++) {
                sum += 2.0 * y[i] * y[j] * Math.Sqrt(Q[i] * Q[j]) * (1.0 - k[i, j]);
            }
        }

        return sum;
    }

    #region Documentation
    /// <summary>
    ///     Gets the linear mixing shape <c>Σᵢ yᵢ Qᵢ</c>.
    /// </summary>
    #endregion
    public static double LinearMixing(double[] y, double[] Q) {
        double sum = 0.0;
        for (int i = 0; i < y.Length; i++) {
            sum += y[i] * Q[i];
        }

        return sum;
    }
}
