/*
 * Models a well's rate in three phases: a linear ramp from zero to the plateau rate over the
 * buildup time, a flat plateau, then exponential decline from the plateau rate. All four
 * parameters are checked to be non-negative, and Cumulative is not implemented.
 */
using Conditions;
using System;

namespace Mimebex.PetroleumEngineering.DCA
{
    public class BasicProfile : DeclineBase
    {
        private readonly double _timeBuildup;
        private readonly double _timePlateau;
        private readonly double _qPlateau;
        private readonly double _di;

        public BasicProfile(double time_buildup, double time_plateau, double Q_plateau, double Di)
        {
            Condition.Requires(time_buildup, nameof(time_buildup))
                .IsGreaterOrEqual(0);
            Condition.Requires(time_plateau, nameof(time_plateau))
                .IsGreaterOrEqual(0);
            Condition.Requires(Q_plateau, nameof(Q_plateau))
                .IsGreaterOrEqual(0);
            Condition.Requires(Di, nameof(Di))
                .IsGreaterOrEqual(0);

            _timeBuildup = time_buildup;
            _timePlateau = time_plateau;
            _qPlateau = Q_plateau;
            _di = Di;
        }

        public override double Rate(double time)
        {
            Condition.Requires(time, nameof(time))
                .IsGreaterOrEqual(0);

            if (time == 0)
            {
                return 0;
            }
            else if (time < _timeBuildup)
            {
                // Linear ramp: plateau 100 and buildup 10 at time 4 give 100 / 10 * 4 = 40.
                // Reached only when buildup is above zero, because time zero has already returned.
                return _qPlateau / _timeBuildup * time;
            }
            else if (Math.Abs(time - _timePlateau) < Epsilon)
            {
                return _qPlateau;
            }
            else if (time < _timeBuildup + _timePlateau)
            {
                return _qPlateau;
            }
            else
            {
                // Decline time is counted from the end of the plateau, so the rate starts at
                // exactly the plateau rate and falls from there.
                return new ExponentialDecline(_qPlateau, _di)
                    .Rate(time - _timeBuildup - _timePlateau);
            }
        }

        public override double Cumulative(double time)
        {
            throw new NotSupportedException();
        }
    }
}
