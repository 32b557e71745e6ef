using System;
using Mimebex.PVT.Measures;
using Mimebex.UnitsOfMeasure.Measures;
using static Conditions.Condition;

namespace Mimebex.PVT.Correlations
{
    public static class BubblePointPressure
    {
        /// <summary>
        /// Correlations for Rsb in PVT Models, Standing, M. B., Mar 1947.
        ///
        /// Data from a berea core containing live crude oil such as might be
        /// encountered in a normal reservoir were used to develop an empirical relationship
        /// showing bubble point pressures and producing gas-oil ratios.  The reservoir
        /// temperature and the oil and gas compositions are the principal factors
        /// affecting these relations.  Correlations have been developed to predict the
        /// bubble-point pressures of oilgas mixtures from one known condition.  Although some deviations occur, the observed values are in general within
        /// + or - 5% of the predicted values.
        /// </summary>
        /// <param name="SGgas">the average specific gravity of the flashed gas from a two stage separator system</param>
        /// <param name="SGoilAPI">stock-tank oil gravity in degrees API</param>
        /// <param name="Rso">producing gas-oil ratio at the bubble point corrected to a base flash temperature of 60 deg F in standard cu.ft. of gas per barrel of stock-tank oil</param>
        /// <param name="T">system temperature in Fahrenheit</param>
        /// <returns>ubble point pressure in psia</returns>
        public static Pressure ByStanding(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
        {
            // Inputs outside Standing's data range fail before any calculation.
            Requires(SGgas.Dmnl, nameof(SGgas)).IsInRange(0.59, 0.95);
            Requires(SGoilAPI.Dmnl, nameof(SGoilAPI)).IsInRange(16.5, 63.8);
            Requires(Rso.ScfPerStb, nameof(Rso)).IsInRange(20, 1425);
            Requires(T.DegF, nameof(T)).IsInRange(100, 258);

            // Pb = 18.2*((Rs/SGg)^0.83 * 10^(0.00091T - 0.0125API) - 1.4); e.g. Rs=500, SGg=0.75,
            // T=200, API=30 gives about 2400 psia.
            var Pb = 18.2 * (Math.Pow(Rso.ScfPerStb / SGgas.Dmnl, 0.83) * (Math.Pow(10, 0.00091 * T.DegF) / Math.Pow(10, 0.0125 * SGoilAPI.Dmnl)) - 1.4);

            // Results outside 130 to 7000 psia fail here, even when the inputs are in range.
            Ensures(Pb, "result").IsInRange(130, 7000);

            return Pressure.FromPsi(Pb);
        }

        /// <summary>
        /// New Correlations for Predicting the Solution GasOil Ratio of Crude Oils,
        /// White Paper, M.A. Vasquez and H.D. Beggs, June 1979
        ///
        /// This method was developed using laboratory tests of 600 bottomhole samples
        /// taken from 91 U.S. and 73 foreign wells.
        /// </summary>
        /// <param name="SGgas">the average specific gravity of the flashed gas from a two stage separator system</param>
        /// <param name="SGoilAPI">stock-tank oil gravity in degrees API</param>
        /// <param name="Rso">producing gas-oil ratio at the bubble point corrected to a base flash temperature of 60 deg F in standard cu.ft. of gas per barrel of stock-tank oil</param>
        /// <param name="T">system temperature in Fahrenheit</param>
        public static Pressure ByVasquezBeggs(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
        {
            double C1 = 0.0362;
            double C2 = 1.0937;
            double C3 = 25.7240;

            // Coefficients change above 30 API, so 30 itself uses the heavy-oil set.
            if (SGoilAPI.Dmnl > 30.0)
            {
                C1 = 0.0178;
                C2 = 1.1870;
                C3 = 23.931;
            }

            // The range checks run after coefficient selection; this order does not change the
            // outcome.
            Requires(SGgas.Dmnl, nameof(SGgas)).IsInRange(0.511, 1.351);
            Requires(SGoilAPI.Dmnl, nameof(SGoilAPI)).IsInRange(15.3, 59.5);
            Requires(Rso.ScfPerStb, nameof(Rso)).IsInRange(10, 5000);
            Requires(T.DegF, nameof(T)).IsInRange(60, 300);

            // T is converted to degrees Rankine by adding 459.67 inside the exponent.
            var Pb = Math.Pow(Rso.ScfPerStb / (C1 * SGgas.Dmnl * Math.Exp(C3 * (SGoilAPI.Dmnl / (T.DegF + 459.67)))), 1 / C2);

            Ensures(Pb, "result").IsInRange(200.0, 6000.0);

            return Pressure.FromPsi(Pb);
        }

        /// <summary>
        ///  Generalized Oil PVT Correlations, SPE 17825, Glaso, 1990
        /// </summary>
        /// <param name="SGgas">the average specific gravity of the flashed gas from a two stage separator system</param>
        /// <param name="SGoilAPI">stock-tank oil gravity in degrees API</param>
        /// <param name="Rso">producing gas-oil ratio at the bubble point corrected to a base flash temperature of 60 deg F in standard cu.ft. of gas per barrel of stock-tank oil</param>
        /// <param name="T">system temperature in Fahrenheit</param>
        public static Pressure ByGlaso(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
        {
            Requires(SGgas.Dmnl, nameof(SGgas)).IsInRange(0.65, 1.276);
            Requires(SGoilAPI.Dmnl, nameof(SGoilAPI)).IsInRange(22.3, 48.1);
            Requires(Rso.ScfPerStb, nameof(Rso)).IsInRange(90, 2637);
            Requires(T.DegF, nameof(T)).IsInRange(80, 280);

            double C1 = 0.816;
            double C2 = 0.172;
            double C3 = -0.989;

            // Glaso correlating number from Rs/SGg, T in degrees F and API.
            var x = Math.Pow(Rso.ScfPerStb / SGgas.Dmnl, C1) * Math.Pow(T.DegF, C2) * Math.Pow(SGoilAPI.Dmnl, C3);
            // log10(Pb) is quadratic in log10(x).
            var Pb = Math.Pow(10, 1.7669 + 1.7447 * Math.Log10(x) - 0.30218 * Math.Log10(x) * Math.Log10(x));

            Ensures(Pb, "result").IsInRange(165, 7142);

            return Pressure.FromPsi(Pb);
        }

        /// <summary>
        /// Empirical Bubble Point Pressure Correlation for Middle East Crude Oils,
        /// SPE 148533, A. Al-Marhoun, 2011
        ///
        /// This work introduces a new Pb correlation based on a total of
        /// 283 Middle East crude-oil samples. A statistical approach was used
        /// to evaluate 13 existing empirical correlations against the laboratory
        /// data. The accuracy of these existing correlations was also tested using
        /// various statistical error analysis techniques and graphical plots.
        /// </summary>
        /// <param name="SGgas">the average specific gravity of the flashed gas from a two stage separator system</param>
        /// <param name="SGoilAPI">stock-tank oil gravity in degrees API</param>
        /// <param name="Rso">producing gas-oil ratio at the bubble point corrected to a base flash temperature of 60 deg F in standard cu.ft. of gas per barrel of stock-tank oil</param>
        /// <param name="T">system temperature in Fahrenheit</param>
        public static Pressure ByAlMarhoun(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
        {
            // Al-Marhoun, Petrosky-Farshad and Dokla-Osman share the same input bounds and the
            // same 130 to 3573 psia result bound.
            Requires(SGgas.Dmnl, nameof(SGgas)).IsInRange(0.752, 1.367);
            Requires(SGoilAPI.Dmnl, nameof(SGoilAPI)).IsInRange(19.4, 44.6);
            Requires(Rso.ScfPerStb, nameof(Rso)).IsInRange(26, 1602);
            Requires(T.DegF, nameof(T)).IsInRange(74, 240);

            var C1 = 0.00538088;
            var C2 = 0.715082;
            var C3 = -1.87784;
            var C4 = 3.1437;
            var C5 = 1.32657;

            // Oil gravity is derived inline with the same 141.5/(131.5+API) relation.
            double SGo = 141.5 / (131.5 + SGoilAPI.Dmnl);

            // This correlation is a pure power law; T uses +460 for degrees Rankine.
            var Pb = C1 * Math.Pow(Rso.ScfPerStb, C2) * Math.Pow(SGgas.Dmnl, C3) * Math.Pow(SGo, C4) * Math.Pow((T.DegF + 460), C5);

            Ensures(Pb, "result").IsInRange(130, 3573);

            return Pressure.FromPsi(Pb);
        }

        /// <summary>
        /// Bubble point pressure by the Petrosky-Farshad correlation.
        /// </summary>
        /// <param name="SGgas">the average specific gravity of the flashed gas from a two stage separator system</param>
        /// <param name="SGoilAPI">stock-tank oil gravity in degrees API</param>
        /// <param name="Rso">producing gas-oil ratio at the bubble point corrected to a base flash temperature of 60 deg F in standard cu.ft. of gas per barrel of stock-tank oil</param>
        /// <param name="T">system temperature in Fahrenheit</param>
        public static Pressure ByPetroskyFarshad(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
        {
            Requires(SGgas.Dmnl, nameof(SGgas)).IsInRange(0.752, 1.367);
            Requires(SGoilAPI.Dmnl, nameof(SGoilAPI)).IsInRange(19.4, 44.6);
            Requires(Rso.ScfPerStb, nameof(Rso)).IsInRange(26, 1602);
            Requires(T.DegF, nameof(T)).IsInRange(74, 240);

            var x = 0.0007916 * Math.Pow(SGoilAPI.Dmnl, 1.541) - 0.00004561 * Math.Pow(T.DegF, 1.3911);
            // The subtraction of 1391.051 can make low-Rs results fall below 130 and fail the
            // check.
            var Pb = 112.727 * Math.Pow(Rso.ScfPerStb, (0.577421)) / (Math.Pow(SGgas.Dmnl, 0.8439) * Math.Pow(10, x)) - 1391.051;

            Ensures(Pb, "result").IsInRange(130, 3573);

            return Pressure.FromPsi(Pb);
        }

        /// <summary>
        /// Bubble point pressure by the Dokla-Osman correlation.
        /// </summary>
        /// <param name="SGgas">the average specific gravity of the flashed gas from a two stage separator system</param>
        /// <param name="SGoilAPI">stock-tank oil gravity in degrees API</param>
        /// <param name="Rso">producing gas-oil ratio at the bubble point corrected to a base flash temperature of 60 deg F in standard cu.ft. of gas per barrel of stock-tank oil</param>
        /// <param name="T">system temperature in Fahrenheit</param>
        public static Pressure ByDoklaOsman(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
        {
            Requires(SGgas.Dmnl, nameof(SGgas)).IsInRange(0.752, 1.367);
            Requires(SGoilAPI.Dmnl, nameof(SGoilAPI)).IsInRange(19.4, 44.6);
            Requires(Rso.ScfPerStb, nameof(Rso)).IsInRange(26, 1602);
            Requires(T.DegF, nameof(T)).IsInRange(74, 240);

            var C1 = 8363.86;
            var C2 = 0.724047;
            var C3 = -1.01049;
            var C4 = 0.107991;
            var C5 = -0.952584;

            double SGo = 141.5 / (131.5 + SGoilAPI.Dmnl);

            var Pb = C1 * Math.Pow(Rso.ScfPerStb, C2) * Math.Pow(SGgas.Dmnl, C3) * Math.Pow(SGo, C4) * Math.Pow((T.DegF + 460), C5);

            Ensures(Pb, "result").IsInRange(130, 3573);

            return Pressure.FromPsi(Pb);
        }

        /// <summary>
        /// An Accurate Bubble Point Pressure Correlation,
        /// SPE 99795, M. E. Dindoruk, P. G. Christman, 2006
        ///
        /// This method was developed using laboratory tests of 208 samples.
        /// </summary>
        /// <param name="SGgas">the average specific gravity of the flashed gas from a two stage separator system</param>
        /// <param name="SGoilAPI">stock-tank oil gravity in degrees API</param>
        /// <param name="Rso">producing gas-oil ratio at the bubble point corrected to a base flash temperature of 60 deg F in standard cu.ft. of gas per barrel of stock-tank oil</param>
        /// <param name="T">system temperature in Fahrenheit</param>
        public static Pressure ByDindorukChristman(GasSpecificGravity SGgas, ApiGravity SGoilAPI, SolutionRelation Rso, Temperature T)
        {
            Requires(SGgas.Dmnl, nameof(SGgas)).IsInRange(0.6017, 1.027);
            Requires(SGoilAPI.Dmnl, nameof(SGoilAPI)).IsInRange(14.7, 40);
            Requires(Rso.ScfPerStb, nameof(Rso)).IsInRange(133, 3050);
            Requires(T.DegF, nameof(T)).IsInRange(117, 276);

            var C1 = 1.42828E-10;
            var C2 = 2.844591797;
            var C3 = -0.000674896;
            var C4 = 1.225226436;
            var C5 = 0.033383304;
            var C6 = -0.272945957;
            var C7 = -0.084226069;
            var C8 = 1.869979257;
            var C9 = 1.221486524;
            var C10 = 1.370508349;
            var C11 = 0.011688308;

            // x uses T in degrees F; C5 + 2*Rs^C6/SGg^C7 must be nonzero because of the -2 power.
            var x = (C1 * Math.Pow(T.DegF, C2) + C3 * Math.Pow(SGoilAPI.Dmnl, C4)) * Math.Pow(C5 + 2 * Math.Pow(Rso.ScfPerStb, C6) / Math.Pow(SGgas.Dmnl, C7), -2);
            var Pb = C8 * (Math.Pow(Rso.ScfPerStb, C9) / Math.Pow(SGgas.Dmnl, C10) * Math.Pow(10, x) + C11);

            // Accepted results range from 926 to 12230 psia.
            Ensures(Pb, "result").IsInRange(926, 12230);

            return Pressure.FromPsi(Pb);
        }
    }
}
