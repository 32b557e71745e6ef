/*
 * Mutable well values, where DimensionlessDistance divides a length by Rw, so 50 over 0.25 gives
 * 200.
 */
namespace Mimebex.Engineering.PTA.Models;

public class Well
{
  public double SkinFactor { get; set; }

  public double Rw { get; set; }

  public double C { get; set; }

  public double DimensionlessDistance(double l)
  {
    return l / Rw;
  }

  public Well()
  {
  }
}
