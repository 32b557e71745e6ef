/*
 * Hyperbolic decline fixed at exponent 0, giving rate Qi * exp(-Di t).
 */
namespace Mimebex.PetroleumEngineering.DCA
{
    public class ExponentialDecline : HyperbolicDecline
    {
        public ExponentialDecline(double Qi, double Di) : base(Qi, Di, 0)
        {
        }
    }
}
