/*
 * Estimates critical properties of a petroleum fraction by correcting an n-alkane reference that
 * has the same boiling point. Below 540 the boiling point depends on molar mass alone; above it, a
 * weak gravity term is added. Critical temperature corrects the n-alkane value for the gap between
 * sample and reference gravity. Critical pressure uses a Lee-Kesler form on the boiling point, and
 * the acentric factor goes through Edmister. Characterize chains these into an SCN Component with
 * no critical volume.
 */
using System;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Characterization
{
    /// <summary>
    /// Twu (1984/1994) hydrocarbon characterization from molar mass and specific gravity.
    /// </summary>
    public sealed class Twu : ICharacterization
    {
        public string Name => "Twu";

        public double BoilingPoint(double Mw, double sg)
        {
            // Example: Mw = 100 gives 2 − 35 + 240.03 + 171.74 = 378.77, in kelvin, the unit
            // LeeKeslerPc assumes.
            if (Mw < 540.0) return 2.0e-6 * Mw * Mw * Mw - 0.0035 * Mw * Mw + 2.4003 * Mw + 171.74;
            return 97.58 * Math.Pow(Mw, 0.3323) * Math.Pow(sg, 0.04609);
        }

        public double CriticalTemperature(double Mw, double sg)
        {
            double Tb = BoilingPoint(Mw, sg), tbg = NAlkaneTc(Tb);
            double sgg = NAlkaneSG(1.0 - Tb / tbg);
            // d is zero when the sample's gravity equals the reference gravity. Then di and z
            // reduce to 0 and 1, leaving Tc equal to the n-alkane value.
            double d = Math.Exp(5.0 * (sgg - sg)) - 1.0;
            double di = d * (-0.270159 / Math.Sqrt(Tb) + (0.0398285 - 0.706691 / Math.Sqrt(Tb)) * d);
            double z = (1.0 + 2.0 * di) / (1.0 - 2.0 * di);
            double Tc = tbg * z * z;
            // Throws through EosBounds when the result falls outside the allowed temperature
            // range.
            EosBounds.Temperature.Validate(Tc, nameof(Tc));
            return Tc;
        }

        public double CriticalPressure(double Mw, double sg) => LeeKeslerPc(BoilingPoint(Mw, sg), sg);

        public double AcentricFactor(double Mw, double sg)
        {
            double Tc = CriticalTemperature(Mw, sg);
            double omega = Edmister.AcentricFactor(Tc, CriticalPressure(Mw, sg), BoilingPoint(Mw, sg));
            EosBounds.AcentricFactor.Validate(omega, nameof(omega));
            return omega;
        }

        public Component Characterize(string name, double Mw, double sg)
        {
            double Tb = BoilingPoint(Mw, sg), Tc = CriticalTemperature(Mw, sg), Pc = CriticalPressure(Mw, sg);
            // AcentricFactor recomputes Tc, Pc and Tb itself from the same inputs.
            double omega = AcentricFactor(Mw, sg);
            return new Component(name, Tc, Pc, omega, Mw / 1000.0, Tb: Tb, Vc: null, Kind: ComponentKind.SCN);
        }

        private static double NAlkaneTc(double Tb) =>
            Tb / (0.533272 + 0.000343831 * Tb + 2.526167e-7 * Tb * Tb - 1.65848e-10 * Tb * Tb * Tb + 4.60774e24 * Math.Pow(Tb, -13.0));
        private static double NAlkaneSG(double alpha) =>
            0.843593 - 0.128624 * alpha - 3.36159 * alpha * alpha * alpha - 13749.5 * Math.Pow(alpha, 12.0);
        private static double LeeKeslerPc(double Tb, double sg)
        {
            // The Lee-Kesler expression works in psia on a Rankine boiling point; the result is
            // then converted to Pa.
            double R = Tb * 1.8; // K -> deg R
            return Math.Exp(8.3634 - 0.0566 / sg - (0.24244 + 2.2898 / sg + 0.11857 / (sg * sg)) * 0.001 * R +
                            (1.4685 + 3.648 / sg + 0.47227 / (sg * sg)) * 0.0000001 * R * R -
                            (0.42019 + 1.6977 / (sg * sg)) * 0.0000000001 * R * R * R) * 6894.757;
        }
    }
}
