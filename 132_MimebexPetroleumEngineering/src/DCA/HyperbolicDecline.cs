/*
 * Arps decline model built from initial rate Qi, nominal decline Di and exponent b. Rate and
 * Cumulative each use the closed form for b within Epsilon of 1 (harmonic) or 0 (exponential), and
 * the general formula otherwise. The constructor checks that inputs are non-negative and that b is
 * at most 10.
 */
using Conditions;
using System;

namespace Mimebex.PetroleumEngineering.DCA
{
    public class HyperbolicDecline : DeclineBase
    {
        // Initial oil rate
        private double Qi { get; }
        // Initial nominal decline rate
        private double Di { get; }
        // Hyperbolic exponent
        private double b { get; }

        public HyperbolicDecline(double Qi, double Di, double b)
        {
            Condition.Requires(Qi, nameof(Qi))
                .IsGreaterOrEqual(0);
            Condition.Requires(Di, nameof(Di))
                .IsGreaterOrEqual(0);
            Condition.Requires(b, nameof(b))
                .IsGreaterOrEqual(0)
                .IsLessOrEqual(10);

            this.Qi = Qi;
            this.Di = Di;
            this.b = b;
        }

        public override double Rate(double time)
        {
            Condition.Requires(time, nameof(time))
                .IsGreaterOrEqual(0);

            double rate;

            if (Math.Abs(b - 1) < Epsilon)
            {
                rate = Qi / (1 + time * Di);
            }
            else if (Math.Abs(b - 0) < Epsilon)
            {
                // When b is 0, 1 / b would be infinite in the general form, so the exponential
                // limit is used instead.
                rate = Qi * Math.Exp(-Di * time);
            }
            else
            {
                // With Qi 100, Di 0.1, b 0.5 and t 10, this gives 100 / 1.5^2, about 44.4.
                rate = Qi / Math.Pow(1 + b * Di * time, 1 / b);
            }

            Condition.Ensures(rate, "result").IsGreaterOrEqual(0);

            return rate;
        }

        public override double Cumulative(double time)
        {
            Condition.Requires(time, nameof(time))
                .IsGreaterOrEqual(0);

            double cum;

            // The general form divides by 1 - b, so b = 1 needs this log form. Qi 100, Di 0.1 and
            // t 10 give 1000 * ln 2, about 693.
            if (Math.Abs(b - 1) < Epsilon)
            {
                cum = Qi / Di * Math.Log(1 + time * Di);
            }
            else if (Math.Abs(b - 0) < Epsilon)
            {
                cum = Qi / Di * (1 - Math.Exp(-Di * time));
            }
            else
            {
                cum = Qi / (Di * (1 - b)) * (1 - Math.Pow(1 + b * Di * time, 1 - 1 / b));
            }

            Condition.Ensures(cum, "result").IsGreaterOrEqual(0);

            return cum;
        }
    }
}
