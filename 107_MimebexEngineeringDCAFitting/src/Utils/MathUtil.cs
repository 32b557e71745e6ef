namespace Mimebex.Engineering.DCA.Fitting.Utils;

/// <summary>
/// Small array helpers for the optimization utilities.
/// </summary>
public static class MathUtil
{
 /// <summary>
 /// A copy of <paramref name="x"/> with each entry clamped into [lower[i], upper[i]].
 /// </summary>
 public static double[] ClampArray(double[] x, double[] lower, double[] upper)
 {
  var clamped = new double[x.Length];
  for (int i = 0; i < x.Length; i++)
  {
   clamped[i] = Math.Min(Math.Max(x[i], lower[i]), upper[i]);
  }
  return clamped;
 }
}
