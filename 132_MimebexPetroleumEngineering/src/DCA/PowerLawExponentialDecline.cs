/*
 * Power-law exponential decline with the rate in closed form. The parameters are public read-only
 * properties, D_inf is checked not to exceed Di_intercept, and Cumulative throws
 * NotSupportedException.
 */
using Conditions;
using System;

namespace Mimebex.PetroleumEngineering.DCA
{
    public class PowerLawExponentialDecline : DeclineBase
    {
        public double Qi_intercept { get; }
        public double Di_intercept { get; }
        public double D_inf { get; }
        public double n { get; }

        public PowerLawExponentialDecline(double Qi_intercept, double Di_intercept,
            double D_inf, double n)
        {
            Condition.Requires(Qi_intercept, nameof(Qi_intercept))
                .IsGreaterOrEqual(0);
            Condition.Requires(Di_intercept, nameof(Di_intercept))
                .IsGreaterOrEqual(0);
            Condition.Requires(D_inf, nameof(D_inf))
                .IsGreaterOrEqual(0)
                .IsLessOrEqual(Di_intercept);
            Condition.Requires(n, nameof(n))
                .IsGreaterOrEqual(0);

            this.Qi_intercept = Qi_intercept;
            this.Di_intercept = Di_intercept;
            this.D_inf = D_inf;
            this.n = n;
        }

        public override double Rate(double time)
        {
            // Negative time is rejected; a negative base raised to a fractional n would give NaN.
            Condition.Requires(time, nameof(time))
                .IsGreaterOrEqual(0);

            // Qi_intercept 100, D_inf 0.01, Di_intercept 0.5, n 0.5 and t 4 give 100 * exp(-0.04 -
            // 1), about 35.3.
            double value = Qi_intercept * Math
                .Exp(-D_inf * time - Di_intercept * Math.Pow(time, n));

            Condition.Ensures(value, "result").IsGreaterOrEqual(0);

            return value;
        }

        public override double Cumulative(double time)
        {
            throw new NotSupportedException();
        }
    }
}
