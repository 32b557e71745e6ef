/*
 * Fixed-point iteration: improveFunc is applied repeatedly from the initial guess until two
 * successive values differ by no more than error, and the latest value is returned.
 */
using System;

namespace Mimebex.PipeFlow.Helpers
{
    public static class MathHelpers
    {
        public static double Convergence(double initial, Func<double, double> improveFunc, double error)
        {
            var x = initial;
            var ximinus1 = double.MaxValue;

            while (Math.Abs(ximinus1 - x) > error)
            {
                ximinus1 = x;
                x = improveFunc.Invoke(ximinus1);
            }

            return x;
        }
    }
}
