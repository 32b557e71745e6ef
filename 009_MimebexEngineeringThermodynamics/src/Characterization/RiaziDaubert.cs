/*
 * Estimates boiling point and critical temperature, pressure and volume of a petroleum fraction
 * from molar mass and specific gravity, using one exponential power-law form with a separate
 * coefficient tuple per property. Each property is converted from field units to SI on return.
 * Characterize derives the acentric factor from three of these estimates through Edmister and
 * builds a single-carbon-number Component.
 */
using System;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Characterization
{
    /// <summary>
    /// Riazi-Daubert (1980) property correlations from molar mass and specific gravity.
    /// </summary>
    public sealed class RiaziDaubert : ICharacterization
    {
        public string Name => "Riazi-Daubert";

        // Tb [deg R].
        private static readonly (double a, double b, double c, double d, double e, double f) _Tb =
            (6.77857, 0.401673, -1.58262, 0.00377409, 2.984036, -0.00425288);
        // Tc [deg R].
        private static readonly (double a, double b, double c, double d, double e, double f) _Tc = (544.4, 0.2998, 1.0555, -0.00013478, -0.61641, 0.0);
        // Pc [psia].
        private static readonly (double a, double b, double c, double d, double e, double f) _Pc = (45203.0, -0.8063, 1.6015, -0.0018078, -0.3084, 0.0);
        // Vc [ft^3/lb].
        private static readonly (double a, double b, double c, double d, double e, double f) _Vc =
            (0.01206, 0.20378, -1.3036, -0.002657, 0.5287, 0.0026012);

        /// <summary>
        /// Evaluates a·M^b·γ^c·exp(d·M + e·γ + f·M·γ). Mw is in g/mol here, since Characterize
        /// divides it by 1000 to store kg/mol.
        /// </summary>
        private static double Correlate(double M, double gamma, (double a, double b, double c, double d, double e, double f) c) =>
            c.a * Math.Pow(M, c.b) * Math.Pow(gamma, c.c) * Math.Exp(c.d * M + c.e * gamma + c.f * M * gamma);

        public double BoilingPoint(double Mw, double sg) => Correlate(Mw, sg, _Tb) / 1.8; // -> K

        public double CriticalTemperature(double Mw, double sg) => Correlate(Mw, sg, _Tc) / 1.8; // -> K

        public double CriticalPressure(double Mw, double sg) => Correlate(Mw, sg, _Pc) * 6894.757; // psi -> Pa

        /// <summary>
        /// Multiplying ft³/lb by molar mass gives ft³/lbmol, and the factor converts that to
        /// m³/mol.
        /// </summary>
        public double CriticalVolume(double Mw, double sg) => Correlate(Mw, sg, _Vc) * Mw * 6.242796057614462e-05;

        public Component Characterize(string name, double Mw, double sg)
        {
            double Tb = BoilingPoint(Mw, sg), Tc = CriticalTemperature(Mw, sg), Pc = CriticalPressure(Mw, sg), Vc = CriticalVolume(Mw, sg);
            double omega = Edmister.AcentricFactor(Tc, Pc, Tb);
            return new Component(name, Tc, Pc, omega, Mw / 1000.0, Tb: Tb, Vc: Vc, Kind: ComponentKind.SCN);
        }
    }
}
