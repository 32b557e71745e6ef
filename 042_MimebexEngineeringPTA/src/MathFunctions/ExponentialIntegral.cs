/*
 * Passes x unchanged to the Mimebex.Numerics.Special exponential integral Ei and returns its
 * result.
 */
namespace Mimebex.Engineering.PTA.MathFunctions;

using Mimebex.Numerics.Special;

public static class ExponentialIntegral
{
  public static double Evaluate(double x)
  {
    return Mimebex.Numerics.Special.ExponentialIntegral.Ei(x);
  }
}
