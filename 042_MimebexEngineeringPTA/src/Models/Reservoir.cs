/*
 * Mutable holder for reservoir Porosity, H, Ct and K, all zero until set.
 */
namespace Mimebex.Engineering.PTA.Models;

public class Reservoir
{
  public double Porosity { get; set; }

  public double H { get; set; }

  public double Ct { get; set; }

  public double K { get; set; }

  public Reservoir()
  {
  }
}
