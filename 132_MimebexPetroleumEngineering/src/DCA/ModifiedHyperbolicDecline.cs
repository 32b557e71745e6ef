/*
 * Hyperbolic decline that switches to exponential decline once the instantaneous decline rate
 * falls below Dlim. Before the switch, both methods delegate to HyperbolicDecline. After it, they
 * restart an ExponentialDecline at time tlim from the rate qlim reached there.
 */
using Conditions;
using System;

namespace Mimebex.PetroleumEngineering.DCA
{
    public class ModifiedHyperbolicDecline : DeclineBase
    {
        // Initial oil rate
        private double Qi { get; }
        // Initial nominal decline rate
        private double Di { get; }
        // Limit decline rate
        private double Dlim { get; }
        // Hyperbolic exponent
        private double b { get; }

        public ModifiedHyperbolicDecline(double Qi, double Di, double Dlim, double b)
        {
            Condition.Requires(Qi, nameof(Qi))
                .IsGreaterOrEqual(0);
            Condition.Requires(Di, nameof(Di))
                .IsGreaterOrEqual(0);
            Condition.Requires(Dlim, nameof(Dlim))
                .IsGreaterOrEqual(0)
                .IsLessOrEqual(Di);
            Condition.Requires(b, nameof(b))
                .IsGreaterOrEqual(0)
                .IsLessThan(10);

            this.Qi = Qi;
            this.Di = Di;
            this.Dlim = Dlim;
            this.b = b;
        }

        public override double Rate(double time)
        {
            Condition.Requires(time, nameof(time))
                .IsGreaterOrEqual(0);

            double rate = 0;
            // With b non-negative, D(t) starts at Di and never grows, so Dt < Dlim marks times
            // past tlim.
            double Dt = D(Di, b, time);
            if (Dt >= Dlim)
            {
                rate = new HyperbolicDecline(Qi, Di, b)
                    .Rate(time);
            }
            else if (Dt < Dlim)
            {
                double qlim = Qlim(Qi, Di, Dlim, b);
                double tlim = Tlim(Di, Dlim, b);
                // Timed from tlim, the exponential tail starts at exactly qlim, the hyperbolic
                // rate at the switch.
                rate = new ExponentialDecline(qlim, Dlim).Rate(time - tlim);
            }

            Condition.Ensures(rate, "result").IsGreaterOrEqual(0);

            return rate;
        }

        public override double Cumulative(double time)
        {
            Condition.Requires(time, nameof(time))
                .IsGreaterOrEqual(0);

            double cum = 0;

            double Dt = D(Di, b, time);
            if (Dt >= Dlim)
            {
                cum = new HyperbolicDecline(Qi, Di, b).Cumulative(time);
            }
            else if (Dt < Dlim)
            {
                double qlim = Qlim(Qi, Di, Dlim, b);
                double tlim = Tlim(Di, Dlim, b);
                // Adds the hyperbolic volume up to tlim to the exponential volume produced since
                // tlim.
                cum = new ExponentialDecline(qlim, Dlim).Cumulative(time - tlim) +
                    new HyperbolicDecline(Qi, Di, b).Cumulative(tlim);
            }

            Condition.Ensures(cum, "result").IsGreaterOrEqual(0);

            return cum;
        }

        private double D(double Di, double b, double t)
        {
            // Di 0.2, b 0.5 and t 10 give 0.2 / 2 = 0.1.
            return Di / (1 + b * Di * t);
        }

        private double Tlim(double Di, double Dlim, double b)
        {
            // Solves D(t) = Dlim for t. Di 0.2, Dlim 0.1 and b 0.5 give (2 - 1) / 0.1 = 10.
            return (Di / Dlim - 1) / (b * Di);
        }

        private double Qlim(double qi, double Di, double Dlim, double b)
        {
            // Hyperbolic rate at tlim, expressed through Dlim / Di. With the values above and Qi
            // 100, this gives 100 * 0.5^2 = 25.
            return qi * Math.Pow(Dlim / Di, 1 / b);
        }
    }
}
