/*
 * Exposes aquifer water-influx calculations as worksheet functions for four models: pot,
 * Schilthuis, Fetkovich and van Everdingen-Hurst. Each method hands its arguments to the matching
 * static method of an engineering class and returns that result unchanged. The attributes carry
 * the worksheet name from MbeFunctionNames and the unit text for each parameter. The functions are
 * meant to be chained on the sheet. The Fetkovich Wi result feeds Wei, which together with J feeds
 * the cumulative influx. The VEH tD, reD and U results feed the VEH cumulative influx. The class
 * holds no fields.
 */
using Mimebex.Engineering.MBE.Aquifer;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.MBE.Aquifer
{
    /// <summary>
    /// Parameter order here is the worksheet order, not always the engine order: two methods
    /// reorder their arguments before delegating, so check each call when a signature changes.
    /// </summary>
    public static class AquiferFunctions
    {
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqPotVol, Description = "Calculates aquifer pore volume for pot aquifer model, [bbl].")]
        [Memoized]
        public static double PotAquiferVolume(
            [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")]
            double phi,
            [ExcelUDFParameter(UnicodeName = "h", Description = "Aquifer thickness, [ft].")]
            double h,
            [ExcelUDFParameter(UnicodeName = "ra", Description = "Outer aquifer radius, [ft].")]
            double ra,
            [ExcelUDFParameter(UnicodeName = "rr", Description = "Reservoir radius, [ft].")]
            double rr,
            [ExcelUDFParameter(UnicodeName = "theta", Description = "Encroachment angle, [dega].")]
            double theta)
        {
            // Takes the same five inputs, in the same order, as FetkovichInitialWaterVolume below,
            // though the two delegate to different engineering classes, so keep their units
            // aligned if either changes.
            return PotAquifer.AquiferVolume(phi, h, ra, rr, theta);
        }

        /// <summary>
        /// Per the description, ct 1e-5 /psi, Wi 1e8 bbl and deltaP 500 psi give 1e-5 × 1e8 × 500 =
        /// 500,000 bbl; deltaP is pi − p, so it is positive once pressure has fallen below initial.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqPotWe, Description = "Calculates instantaneous water influx for pot aquifer, [bbl]. We = ct * Wi * deltaP.")]
        [Memoized]
        public static double PotWaterInflux(
            [ExcelUDFParameter(UnicodeName = "ct", Description = "Total compressibility, [1/psi].")]
            double ct,
            [ExcelUDFParameter(UnicodeName = "Wi", Description = "Initial aquifer volume, [bbl].")]
            double Wi,
            [ExcelUDFParameter(UnicodeName = "deltaP", Description = "Pressure drop = pi - p, [psi].")]
            double deltaP)
        {
            return PotAquifer.WaterInflux(ct, Wi, deltaP);
        }

        /// <summary>
        /// Gives a rate, not a volume: per the description, C 10 bbl/(psi·d), Pi 3000 and P 2900
        /// give 10 × 100 = 1000 bbl/d; SchilthuisCumulativeInflux integrates the same drop over
        /// time instead.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqSchRate, Description = "Calculates instantaneous water influx rate (Schilthuis), [bbl/d]. qw = C * (pi - p).")]
        [Memoized]
        public static double SchilthuisInfluxRate(
            [ExcelUDFParameter(UnicodeName = "C", Description = "Aquifer constant, [bbl/(psi.d)].")]
            double C,
            [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial pressure, [psi].")]
            double pi,
            [ExcelUDFParameter(UnicodeName = "P", Description = "Current reservoir pressure, [psi].")]
            double p)
        {
            return SchilthuisAquifer.InfluxRate(C, pi, p);
        }

        /// <summary>
        /// Per the description's trapezoid rule, C 10, Pi 3000, pressures {3000, 2900, 2800} and
        /// times {0, 100, 200} give drops 0, 100 and 200 and step areas 5000 and 15000 psi·d. The
        /// resulting column is {0, 50000, 200000} bbl. The output has one entry per time, so the
        /// two arrays go in as matching pairs.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqSchWe, Description = "Calculates cumulative water influx (Schilthuis) at every time step by trapezoidal integration, [bbl]. Spills one value per time, down a column: We(t_k) = C × ∫(pi − p)dt from the first time to t_k, so the first value is 0 and the last is the total influx.")]
        [Memoized]
        public static double[] SchilthuisCumulativeInflux(
            [ExcelUDFParameter(UnicodeName = "C", Description = "Aquifer constant, [bbl/(psi.d)].")]
            double C,
            [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial pressure, [psi].")]
            double pi,
            [ExcelUDFParameter(UnicodeName = "pressures", Description = "Reservoir pressures at each time step, [psi].")]
            double[] pressures,
            [ExcelUDFParameter(UnicodeName = "times", Description = "Times corresponding to pressures, strictly increasing, at least 2, [d].")]
            double[] times)
        {
            return SchilthuisAquifer.CumulativeInflux(C, pi, pressures, times);
        }

        /// <summary>
        /// Wei is the influx if aquifer pressure fell all the way to zero: per the description, ct
        /// 1e-5, Wi 1e8 and Pi 3000 give 3,000,000 bbl; the FetkovichInitialWaterVolume result fits
        /// the Wi input.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqFetWei, Description = "Calculates maximum encroachable water (Fetkovich), [bbl]. Wei = ct * Wi * pi.")]
        [Memoized]
        public static double FetkovichMaxEncroachable(
            [ExcelUDFParameter(UnicodeName = "ct", Description = "Total aquifer compressibility, [1/psi].")]
            double ct,
            [ExcelUDFParameter(UnicodeName = "Wi", Description = "Initial water volume in aquifer, [bbl].")]
            double Wi,
            [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial aquifer pressure, [psi].")]
            double pi)
        {
            return FetkovichAquifer.MaxEncroachableWater(ct, Wi, pi);
        }

        [ExcelUDF(UnicodeName = MbeFunctionNames.AqFetJ, Description = "Calculates aquifer productivity index for radial flow (Fetkovich), [bbl/(psi.d)].")]
        [Memoized]
        public static double FetkovichProductivityIndex(
            [ExcelUDFParameter(UnicodeName = "K", Description = "Aquifer permeability, [mD].")]
            double k,
            [ExcelUDFParameter(UnicodeName = "h", Description = "Aquifer thickness, [ft].")]
            double h,
            [ExcelUDFParameter(UnicodeName = "Uw", Description = "Water viscosity, [cP].")]
            double muw,
            [ExcelUDFParameter(UnicodeName = "ra", Description = "Outer aquifer radius, [ft].")]
            double ra,
            [ExcelUDFParameter(UnicodeName = "rr", Description = "Reservoir radius, [ft].")]
            double rr,
            [ExcelUDFParameter(UnicodeName = "theta", Description = "Encroachment angle, [dega].")]
            double theta)
        {
            // Radial form, from ra, rr and the encroachment angle in degrees; its result is the J
            // input of FetkovichInfluxRate and FetkovichCumulativeInflux.
            return FetkovichAquifer.ProductivityIndexRadial(k, h, muw, ra, rr, theta);
        }

        [ExcelUDF(UnicodeName = MbeFunctionNames.AqFetJLin, Description = "Calculates aquifer productivity index for linear flow (Fetkovich), [bbl/(psi.d)].")]
        [Memoized]
        public static double FetkovichProductivityIndexLinear(
            [ExcelUDFParameter(UnicodeName = "K", Description = "Aquifer permeability, [mD].")]
            double k,
            [ExcelUDFParameter(UnicodeName = "h", Description = "Aquifer thickness, [ft].")]
            double h,
            [ExcelUDFParameter(UnicodeName = "Uw", Description = "Water viscosity, [cP].")]
            double muw,
            [ExcelUDFParameter(UnicodeName = "w", Description = "Width of aquifer face, [ft].")]
            double w,
            [ExcelUDFParameter(UnicodeName = "L", Description = "Length of aquifer, [ft].")]
            double L)
        {
            // The engineering method takes w and L before muw, while the sheet passes muw before
            // w, so the arguments are reordered here; passing them in declared order would put
            // viscosity in the width slot.
            return FetkovichAquifer.ProductivityIndexLinear(k, h, w, L, muw);
        }

        /// <summary>
        /// Aquifer pressure falls linearly with the share of Wei already produced: Pi 3000, We 1e6
        /// and Wei 1e7 give 3000 × (1 − 0.1) = 2700 psi, and We equal to Wei gives 0.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqFetPa, Description = "Calculates average aquifer pressure (Fetkovich), [psi]. pa = pi * (1 - We/Wei).")]
        [Memoized]
        public static double FetkovichAverageAquiferPressure(
            [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial aquifer pressure, [psi].")]
            double pi,
            [ExcelUDFParameter(UnicodeName = "We", Description = "Cumulative water influx, [bbl].")]
            double We,
            [ExcelUDFParameter(UnicodeName = "Wei", Description = "Maximum encroachable water, [bbl].")]
            double Wei)
        {
            return FetkovichAquifer.AverageAquiferPressure(pi, We, Wei);
        }

        /// <summary>
        /// Per the description, J 20, pa 2700 and pr 2500 give 20 × 200 = 4000 bbl/d; a pr above pa
        /// gives a negative value.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqFetRate, Description = "Calculates water influx rate (Fetkovich), [bbl/d]. qw = J * (pa - pr).")]
        [Memoized]
        public static double FetkovichInfluxRate(
            [ExcelUDFParameter(UnicodeName = "J", Description = "Aquifer productivity index, [bbl/(psi.d)].")]
            double J,
            [ExcelUDFParameter(UnicodeName = "pa", Description = "Average aquifer pressure, [psi].")]
            double pa,
            [ExcelUDFParameter(UnicodeName = "pr", Description = "Reservoir boundary pressure, [psi].")]
            double pr)
        {
            return FetkovichAquifer.InfluxRate(J, pa, pr);
        }

        [ExcelUDF(UnicodeName = MbeFunctionNames.AqFetWi, Description = "Calculates initial water volume in aquifer (radial), [bbl].")]
        [Memoized]
        public static double FetkovichInitialWaterVolume(
            [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")]
            double phi,
            [ExcelUDFParameter(UnicodeName = "h", Description = "Aquifer thickness, [ft].")]
            double h,
            [ExcelUDFParameter(UnicodeName = "ra", Description = "Outer aquifer radius, [ft].")]
            double ra,
            [ExcelUDFParameter(UnicodeName = "rr", Description = "Reservoir radius, [ft].")]
            double rr,
            [ExcelUDFParameter(UnicodeName = "theta", Description = "Encroachment angle, [dega].")]
            double theta)
        {
            // The result is the initial aquifer volume that FetkovichMaxEncroachable takes as Wi.
            return FetkovichAquifer.InitialWaterVolume(phi, h, ra, rr, theta);
        }

        /// <summary>
        /// Per the parameter text, the first pressure equals Pi, so the first value is 0. Each
        /// later step lowers aquifer pressure by the influx already taken, which is why both Wei
        /// and J are needed.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqFetWe, Description = "Calculates cumulative water influx (Fetkovich) at every time step from the boundary-pressure history, by Fetkovich's incremental form with the aquifer pressure depleted step by step. Spills one value per time, down a column, the first 0, [bbl].")]
        [Memoized]
        public static double[] FetkovichCumulativeInflux(
            [ExcelUDFParameter(UnicodeName = "Wei", Description = "Maximum encroachable water, [bbl].")]
            double Wei,
            [ExcelUDFParameter(UnicodeName = "J", Description = "Aquifer productivity index, [bbl/(psi.d)].")]
            double J,
            [ExcelUDFParameter(UnicodeName = "Pi", Description = "Initial aquifer pressure, [psi].")]
            double pi,
            [ExcelUDFParameter(UnicodeName = "pressures", Description = "Reservoir pressure at the reservoir-aquifer boundary at each time, the first equal to Pi, [psi].")]
            double[] pressures,
            [ExcelUDFParameter(UnicodeName = "times", Description = "Times corresponding to pressures, strictly increasing, at least 2, [d].")]
            double[] times)
        {
            // The engineering method takes times before pressures, the reverse of the worksheet
            // order, so the two arrays are swapped here.
            return FetkovichAquifer.CumulativeInflux(Wei, J, pi, times, pressures);
        }

        /// <summary>
        /// Example: k 100, t 365, phi 0.2, Uw 0.5, ct 1e-5 and rr 2000 give 230.97 / 4 ≈ 57.7. The
        /// 0.006328 factor goes with the units stated here: t in days, k in mD, rr in ft.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqVehTd, Description = "Calculates dimensionless time for VEH aquifer, [dimensionless]. tD = 0.006328*k*t / (phi*muw*ct*rr^2).")]
        [Memoized]
        public static double VehDimensionlessTime(
            [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")]
            double k,
            [ExcelUDFParameter(UnicodeName = "t", Description = "Time, [d].")]
            double t,
            [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")]
            double phi,
            [ExcelUDFParameter(UnicodeName = "Uw", Description = "Water viscosity, [cP].")]
            double muw,
            [ExcelUDFParameter(UnicodeName = "ct", Description = "Total compressibility, [1/psi].")]
            double ct,
            [ExcelUDFParameter(UnicodeName = "rr", Description = "Reservoir radius, [ft].")]
            double rr)
        {
            // Called once per time step, the results form the tD column that VehCumulativeInflux
            // expects.
            return VanEverdingenHurst.DimensionlessTime(k, t, phi, muw, ct, rr);
        }

        [ExcelUDF(UnicodeName = MbeFunctionNames.AqVehReD, Description = "Calculates dimensionless radius for VEH aquifer, [dimensionless]. reD = ra / rr.")]
        [Memoized]
        public static double VehDimensionlessRadius(
            [ExcelUDFParameter(UnicodeName = "ra", Description = "Outer aquifer radius, [ft].")]
            double ra,
            [ExcelUDFParameter(UnicodeName = "rr", Description = "Reservoir radius, [ft].")]
            double rr)
        {
            // ra 20000 and rr 2000 give reD 10, the value VehDimensionlessInfluxFinite and
            // VehCumulativeInflux take as reD.
            return VanEverdingenHurst.DimensionlessRadius(ra, rr);
        }

        [ExcelUDF(UnicodeName = MbeFunctionNames.AqVehU, Description = "Calculates aquifer constant for VEH model, [bbl/psi]. U = 1.119 * phi * ct * h * rr^2 * (theta/360).")]
        [Memoized]
        public static double VehAquiferConstant(
            [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")]
            double phi,
            [ExcelUDFParameter(UnicodeName = "ct", Description = "Total compressibility, [1/psi].")]
            double ct,
            [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")]
            double h,
            [ExcelUDFParameter(UnicodeName = "rr", Description = "Reservoir radius, [ft].")]
            double rr,
            [ExcelUDFParameter(UnicodeName = "theta", Description = "Encroachment angle, [dega].")]
            double theta)
        {
            // Per the description, phi 0.2, ct 1e-5, h 50, rr 2000 and theta 360 give 1.119 × 0.2
            // × 1e-5 × 50 × 4e6 × 1 ≈ 447.6 bbl/psi; theta 180 halves it.
            return VanEverdingenHurst.AquiferConstant(phi, ct, h, rr, theta);
        }

        [ExcelUDF(UnicodeName = MbeFunctionNames.AqVehWdInf, Description = "Calculates dimensionless influx for infinite aquifer (VEH), [dimensionless]. Uses Edwardson correlation.")]
        [Memoized]
        public static double VehDimensionlessInfluxInfinite(
            [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time.")]
            double tD)
        {
            // Takes only tD, with no radius input, because the aquifer is treated as unbounded.
            return VanEverdingenHurst.DimensionlessInfluxInfinite(tD);
        }

        [ExcelUDF(UnicodeName = MbeFunctionNames.AqVehWdFin, Description = "Calculates dimensionless influx for finite aquifer (VEH), [dimensionless].")]
        [Memoized]
        public static double VehDimensionlessInfluxFinite(
            [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time.")]
            double tD,
            [ExcelUDFParameter(UnicodeName = "reD", Description = "Dimensionless radius = ra/rr.")]
            double reD)
        {
            // tD and reD come from VehDimensionlessTime and VehDimensionlessRadius; reD is the
            // ratio ra/rr, not a radius in feet.
            return VanEverdingenHurst.DimensionlessInfluxFinite(tD, reD);
        }

        /// <summary>
        /// Per the description, the row for step 2 is U × (dP1·WD(tD2 − tD0) + dP2·WD(tD2 − tD1)).
        /// Each row adds every earlier pressure step, weighted by WD at the dimensionless time
        /// elapsed since that step.
        /// </summary>
        [ExcelUDF(UnicodeName = MbeFunctionNames.AqVehWe, Description = "Calculates cumulative water influx by van Everdingen-Hurst superposition of the pressure-drop steps, We(tj) = U times the sum over i up to j of dPi·WD(tDj − tD(i−1)). Spills one value per step, down a column, [bbl].")]
        [Memoized]
        public static double[] VehCumulativeInflux(
            [ExcelUDFParameter(UnicodeName = "U", Description = "Aquifer constant, [bbl/psi].")]
            double U,
            [ExcelUDFParameter(UnicodeName = "dP", Description = "Pressure-drop step applied at each time; for Dake's method the averaged step (p(j−1) − p(j+1))/2, [psi].")]
            double[] pressureDrops,
            [ExcelUDFParameter(UnicodeName = "tD", Description = "Dimensionless time at each step (PO.MBE.Aq.VEH.tD), [dimensionless].")]
            double[] dimensionlessTimes,
            [ExcelUDFParameter(UnicodeName = "reD", Description = "Optional. Dimensionless aquifer radius ra/rr, above 1, [dimensionless]. Omitted: an infinite aquifer.")]
            double reD = double.NaN)
        {
            // NaN is the default so that an omitted reD can be told apart from any real radius. It
            // is turned into positive infinity, so an infinite aquifer reaches the engineering
            // method as an unbounded outer radius. Any NaN reD, omitted or passed, takes that
            // path.
            return VanEverdingenHurst.CumulativeInflux(U, pressureDrops, dimensionlessTimes, double.IsNaN(reD) ? double.PositiveInfinity : reD);
        }
    }
}
