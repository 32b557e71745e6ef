using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.DCA.DeclineModels;

namespace Mimebex.Engineering.DCA.FPP
{
    /// <summary>
    /// Field rate is the discrete convolution of the schedule with the single-well profile: each
    /// schedule entry scales a copy of the profile that starts at that step.
    /// </summary>
    public class DrillingScheduleProfile : DeclineModelBase
    {
        private readonly List<double> _timeSeries;
        private readonly List<double> _profile;
        private readonly List<double> _schedule;

        /// <summary>
        /// The lists are stored by reference, so later changes by the caller change every result.
        /// </summary>
        public DrillingScheduleProfile(List<double> timeSeries, List<double> profile, List<double> schedule) : base(Array.Empty<double>())
        {
            _timeSeries = timeSeries;
            _profile = profile;
            _schedule = schedule;
        }

        public override double Rate(double time)
        {
            // The time must match a sample within Epsilon. Otherwise the index is -1, the loop
            // never runs and the rate is 0. The schedule and profile need at least index+1
            // entries.
            var index = _timeSeries.FindIndex(v => Math.Abs(v - time) < Epsilon);

            double rate = 0;

            // Example: schedule [2, 1] and profile [100, 80] give 1*100 + 2*80 = 260 at index 1.
            for (int i = 0; i <= index; i++)
            {
                rate += _schedule[index - i] * _profile[i];
            }

            return rate;
        }

        /// <summary>
        /// Calculates the cumulative volume at the specified time.
        /// </summary>
        /// <remarks>This method computes the cumulative volume using piecewise linear approximation of
        /// the underlying scheduled rate series. If the specified time falls between measured times, the rate is
        /// estimated by interpolation. The returned volume may depend on internal time series data that must be
        /// initialized before invoking this method.</remarks>
        /// <param name="time">The elapsed time, in arbitrary time units, for which to calculate the cumulative volume.</param>
        /// <returns>The cumulative volume computed up to the specified time. Returns 0.0 if the time series is empty
        /// or the specified time is at or before its first entry.</returns>
        public override double Cumulative(double time)
        {
            double CalculateHistoricalRateAt(int idx)
            {
                double r = 0;
                for (int k = 0; k <= idx; k++)
                {
                    r += _schedule[idx - k] * _profile[k];
                }
                return r;
            }

            double CalculateTrapezoidalSum(int lastIndex)
            {
                if (lastIndex <= 0) return 0.0;

                double sum = 0;
                double prevTime = _timeSeries[0];
                double prevRate = CalculateHistoricalRateAt(0);

                for (int k = 1; k <= lastIndex; k++)
                {
                    double currTime = _timeSeries[k];
                    double currRate = CalculateHistoricalRateAt(k);
                    double dt = currTime - prevTime;

                    // Repeated or decreasing times add no area.
                    if (dt > 0)
                        sum += ((prevRate + currRate) / 2.0) * dt;

                    prevTime = currTime;
                    prevRate = currRate;
                }

                return sum;
            }

            DeclineBounds.Time.Validate(time, nameof(time));

            if (_timeSeries == null || _timeSeries.Count == 0) return 0.0;
            // There is no volume at or before the first sample.
            if (time <= _timeSeries[0] + Epsilon) return 0.0;

            var index = _timeSeries.FindIndex(v => Math.Abs(v - time) < 1e-10);

            if (index >= 0)
                return CalculateTrapezoidalSum(index);

            int upperIdx = -1;
            for (int i = 0; i < _timeSeries.Count; i++)
            {
                if (_timeSeries[i] > time) { upperIdx = i; break; }
            }

            // Past the last sample the volume stops growing, because the rate is not extrapolated.
            if (upperIdx == -1)
                return CalculateTrapezoidalSum(_timeSeries.Count - 1);

            int lowerIdx = Math.Max(0, upperIdx - 1);

            double ratePrev = CalculateHistoricalRateAt(lowerIdx);
            double cumPrev = CalculateTrapezoidalSum(lowerIdx);
            double timePrev = _timeSeries[lowerIdx];

            double timeCurr = _timeSeries[upperIdx];
            double rateCurr = CalculateHistoricalRateAt(upperIdx);

            double dt_portion = time - timePrev;
            double full_dt = timeCurr - timePrev;

            if (full_dt <= 0) return cumPrev;

            // Example: with ratePrev 100 and rateCurr 80, halfway through a 10-unit step the rate
            // is 90 and the tail is (100+90)/2*5 = 475.
            double rateAtTime = ratePrev + (rateCurr - ratePrev) * (dt_portion / full_dt);
            double tailSum = ((ratePrev + rateAtTime) / 2.0) * dt_portion;

            return cumPrev + tailSum;
        }

        public override double TimeToReachRate(double rateLimit, double tolerance = 1e-9, int maxIterations = 100)
        {
            rateLimit = NormalizeRateLimit(rateLimit);

            if (_timeSeries == null || _timeSeries.Count == 0) return double.PositiveInfinity;
            if (_schedule == null || _profile == null) return double.PositiveInfinity;

            // Find the last index where the schedule is active
            int startIdx = -1;
            for (int i = 0; i < _schedule.Count; i++)
            {
                if (_schedule[i] > 0) { startIdx = i; }
            }

            if (startIdx < 0) return 0.0; // Schedule never activates

            double RateAtIndex(int idx)
            {
                double r = 0;
                for (int k = 0; k <= idx; k++)
                {
                    r += _schedule[idx - k] * _profile[k];
                }
                return r;
            }

            // The search starts at the last active drilling step, so a drop below the limit before
            // the final wells start is never returned.
            int searchStart = startIdx;

            // A schedule longer than the time series is clamped to the last sample.
            if (searchStart >= _timeSeries.Count) searchStart = _timeSeries.Count - 1;

            // Check if already below or equal to limit
            if (RateAtIndex(searchStart) <= rateLimit + tolerance) return _timeSeries[searchStart];

            // Linear interpolation across time intervals
            for (int i = searchStart; i < _timeSeries.Count - 1; i++)
            {
                double r1 = RateAtIndex(i);
                double r2 = RateAtIndex(i + 1);

                // We want the first time the rate drops to or below rateLimit
                if (r2 <= rateLimit + tolerance)
                {
                    double t1 = _timeSeries[i];
                    double t2 = _timeSeries[i + 1];

                    double dt = t2 - t1;
                    if (dt <= 0) return t2;

                    double dr = r2 - r1;
                    // A flat segment would divide by zero.
                    if (Math.Abs(dr) < 1e-20) return t2;

                    double fraction = (rateLimit - r1) / dr;
                    // The test accepts r2 up to tolerance above the limit, which can push the
                    // fraction past 1. Clamping keeps the result between t1 and t2.
                    if (fraction < 0) fraction = 0;
                    if (fraction > 1) fraction = 1;

                    return t1 + fraction * dt;
                }
            }

            // Limit was never reached within the bounded time steps
            return double.PositiveInfinity;
        }

        public override string GetParameters()
        {
            return $"timeSeries.Count = {_timeSeries?.Count ?? 0}, profile.Count = {_profile?.Count ?? 0}, schedule.Count = {_schedule?.Count ?? 0}";
        }
    }
}
