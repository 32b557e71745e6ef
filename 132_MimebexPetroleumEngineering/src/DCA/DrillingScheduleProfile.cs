/*
 * Builds a combined rate by discrete convolution of a per-step rate profile with a schedule of
 * weights. The requested time is mapped to a step index through the time series.
 */
using System;
using System.Collections.Generic;

namespace Mimebex.PetroleumEngineering.DCA
{
    public class DrillingScheduleProfile : DeclineBase
    {
        private readonly List<double> _timeSeries;
        private readonly List<double> _profile;
        private readonly List<double> _schedule;

        public DrillingScheduleProfile(List<double> timeSeries, List<double> profile,
            List<double> schedule)
        {
            _timeSeries = timeSeries;
            _profile = profile;
            _schedule = schedule;
        }

        public override double Rate(double time)
        {
            // Time must match a series entry within Epsilon. With no match FindIndex returns -1,
            // the loop runs zero times, and the rate is 0.
            var idx_next = _timeSeries.FindIndex(v => Math.Abs(v - time) < Epsilon);
            double rate = 0;

            for (int idx = 0; idx <= idx_next; idx++)
            {
                // Schedule runs backward while profile runs forward, so at index 2 the rate is
                // s[2]*p[0] + s[1]*p[1] + s[0]*p[2].
                rate += _schedule[idx_next - idx] * _profile[idx];
            }

            return rate;
        }

        public override double Cumulative(double time)
        {
            throw new NotSupportedException();
        }
    }
}
