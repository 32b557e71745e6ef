/*
 * Mutable holder for two fluid values, Ul and B, each zero until set.
 */
namespace Mimebex.Engineering.PTA.Models;

public class Fluid
{
  public double Ul
  {
    get; set;
  }

  public double B
  {
    get; set;
  }

  public Fluid()
  {
  }
}
