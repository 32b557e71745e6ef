/*
 * Hyperbolic decline fixed at exponent 1, giving rate Qi / (1 + Di t).
 */
namespace Mimebex.PetroleumEngineering.DCA
{
    public class HarmonicDecline : HyperbolicDecline
    {
        public HarmonicDecline(double Qi, double Di) : base(Qi, Di, 1)
        {

        }
    }
}
