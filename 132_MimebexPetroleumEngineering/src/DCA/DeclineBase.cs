/*
 * Base for models that give rate and cumulative production at a time.
 */
namespace Mimebex.PetroleumEngineering.DCA
{
    public abstract class DeclineBase
    {
        protected const double Epsilon = 1e-10;

        public abstract double Rate(double time);

        public abstract double Cumulative(double time);
    }
}
