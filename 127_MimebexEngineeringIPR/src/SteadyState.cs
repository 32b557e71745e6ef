using MathNet.Numerics;
using System;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.IPR
{
    /// <summary>
    /// Steady-state productivity index calculations
    /// </summary>
    public static class SteadyState
    {
        /// <summary>
        /// Calculate productivity index based on Radial flow model
        /// </summary>
        /// <param name="K">Effective permeability in md</param>
        /// <param name="h">Formation thickness in ft</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <param name="Re">Reservoir radius in ft</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="S">Skin factor</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        public static double ProductivityIndex(double K, double h, double Bl, double Ul, double Re, double Rw, double S)
        {
            // The radial model checks K and h with the general bounds, while the horizontal-well
            // models below use the Positive variants.
            PermeabilityBounds.Any.Validate(K);
            ReservoirLengthBounds.FormationThickness.Validate(h);
            ProductionBounds.FormationVolumeFactor.Validate(Bl);
            PtaFluidBounds.Viscosity.Validate(Ul);
            ProductionBounds.DrainageRadius.Validate(Re);
            ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw);
            ProductionBounds.SkinFactor.Validate(S);

            // 1/141.2 ≈ 0.00708, so this is the same field-unit constant the other models write as
            // a multiplier.
            double J = K * h / (141.2 * Bl * Ul * ProductionCommon.DrainageTerm(Re, Rw, S));
            ProductionBounds.ProductivityIndex.Validate(J, "result");
            return J;
        }

        /// <inheritdoc cref="InflowPerformance.Rate(double, double, double)" />
        public static double Rate(double J, double Pe, double Pwf) => InflowPerformance.Rate(J, Pe, Pwf);

        /// <inheritdoc cref="InflowPerformance.RateByGeneralizedVogel(double, double, double, double)" />
        public static double RateByGeneralizedVogel(double J, double Pe, double Pwf, double Pb)
            => InflowPerformance.RateByGeneralizedVogel(J, Pe, Pwf, Pb);

        /// <summary>
        /// Calculate productivity index based on Borisov's model
        /// </summary>
        /// <param name="L">Well length in ft</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="Re">Drainage radius in ft</param>
        /// <param name="h">Formation thiclness in ft</param>
        /// <param name="K">Effective permeability in md</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        public static double ProductivityIndexByBorisov(double L, double Rw, double Re, double h, double K, double Bl, double Ul)
        {
            ProductionBounds.LengthPositive.Validate(L);
            ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw);
            ProductionBounds.DrainageRadius.Validate(Re);
            ReservoirLengthBounds.FormationThicknessPositive.Validate(h);
            PermeabilityBounds.Positive.Validate(K);
            ProductionBounds.FormationVolumeFactor.Validate(Bl);
            PtaFluidBounds.Viscosity.Validate(Ul);

            // Both log arguments must be positive, so 4·Re/L and h/(2π·Rw) set the valid geometry.
            // L is the whole horizontal length, as in Borisov's ln(4·Re/L); h/L weights the
            // vertical-flow term.
            double J = 0.00708 * h * K / (Ul * Bl)
                / (Math.Log(4 * Re / L) + h / L * Math.Log(h / (2 * Math.PI * Rw)));
            ProductionBounds.ProductivityIndex.Validate(J, "result");
            return J;
        }

        /// <summary>
        /// Calculate productivity index based on Graves et al's model
        /// </summary>
        /// <param name="L">Well length in ft</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="Re">Drainage radius in ft</param>
        /// <param name="h">Formation thiclness in ft</param>
        /// <param name="Kz">Effective permeability in z direction in md</param>
        /// <param name="Kxy">Effective permeability in xy direction in md</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        public static double ProductivityIndexByGRJ(double L, double Rw, double Re, double h, double Kz,
            double Kxy, double Bl, double Ul)
        {
            ProductionBounds.LengthPositive.Validate(L);
            ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw);
            ProductionBounds.DrainageRadius.Validate(Re);
            ReservoirLengthBounds.FormationThicknessPositive.Validate(h);
            PermeabilityBounds.Positive.Validate(Kxy);
            PermeabilityBounds.Positive.Validate(Kz);
            ProductionBounds.FormationVolumeFactor.Validate(Bl);
            PtaFluidBounds.Viscosity.Validate(Ul);

            // Past 2·Re the term 1 − (L/2Re)² in A turns negative and its square root is NaN. At
            // exactly L = 2·Re, A = 1 and ln(A) = 0.
            if (L > 2 * Re)
            {
                throw new ArgumentOutOfRangeException(nameof(L),
                    L, $"Well length ({L} ft) cannot exceed the drainage diameter 2·Re ({2 * Re} ft)");
            }

            // beta² = Kxy/Kz is what enters the formula. It is 1 for an isotropic formation.
            double beta = Math.Sqrt(Kxy / Kz); // anisotropic ratio
            // Example: L = 1000 ft, Re = 1000 ft gives L/(2Re) = 0.5, sqrt(0.75) ≈ 0.866 and A ≈
            // 1.866/0.5 ≈ 3.73.
            double A = (1 + Math.Sqrt(1 - Math.Pow(L / (2 * Re), 2))) / (L / (2 * Re));
            double J = 0.00708 * Kxy * L / (Ul * Bl)
                / (L / h * Math.Log(A) + beta * beta * Math.Log(h / (2 * Rw)));
            ProductionBounds.ProductivityIndex.Validate(J, "result");
            return J;
        }

        /// <summary>
        /// Calculate productivity index based on Joshi's model
        /// </summary>
        /// <param name="L">Well length in ft</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="Re">Drainage radius in ft</param>
        /// <param name="h">Formation thiclness in ft</param>
        /// <param name="Kz">Effective permeability in z direction in md</param>
        /// <param name="Kxy">Effective permeability in xy direction in md</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        public static double ProductivityIndexByJoshi(double L, double Rw, double Re, double h, double Kz,
            double Kxy, double Bl, double Ul)
        {
            ProductionBounds.LengthPositive.Validate(L);
            ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw);
            ProductionBounds.DrainageRadius.Validate(Re);
            ReservoirLengthBounds.FormationThicknessPositive.Validate(h);
            PermeabilityBounds.Positive.Validate(Kxy);
            PermeabilityBounds.Positive.Validate(Kz);
            ProductionBounds.FormationVolumeFactor.Validate(Bl);
            PtaFluidBounds.Viscosity.Validate(Ul);

            double J = 0.00708 * h * Kxy / (Ul * Bl);
            // a is never below L/2, because the outer square root is at least 1. That keeps a² −
            // (L/2)² on the next line non-negative. Example: L = 1000, Re = 1000 gives a ≈ 1064 ft
            // and A ≈ 4.01.
            double a = L / 2 * Math.Sqrt(0.5 + Math.Sqrt(0.25 + Math.Pow(2 * Re / L, 4)));
            double A = (a + Math.Sqrt(Math.Pow(a, 2) - Math.Pow(L / 2, 2))) / (L / 2);
            double beta = Math.Sqrt(Kxy / Kz);
            J /= Math.Log(A) + beta * beta * h / L * Math.Log(h / (2 * Rw));
            ProductionBounds.ProductivityIndex.Validate(J, "result");
            return J;
        }

        /// <summary>
        /// Calculate productivity index based on Joshi's model corrected by Furui
        /// </summary>
        /// <param name="L">Well length in ft</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="Re">Drainage radius in ft</param>
        /// <param name="h">Formation thiclness in ft</param>
        /// <param name="Kz">Effective permeability in z direction in md</param>
        /// <param name="Kxy">Effective permeability in xy direction in md</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        public static double ProductivityIndexByJoshiCorrected(double L, double Rw, double Re, double h,
            double Kz, double Kxy, double Bl, double Ul)
        {
            ProductionBounds.LengthPositive.Validate(L);
            ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw);
            ProductionBounds.DrainageRadius.Validate(Re);
            ReservoirLengthBounds.FormationThicknessPositive.Validate(h);
            PermeabilityBounds.Positive.Validate(Kxy);
            PermeabilityBounds.Positive.Validate(Kz);
            ProductionBounds.FormationVolumeFactor.Validate(Bl);
            PtaFluidBounds.Viscosity.Validate(Ul);

            // Same a and A as the uncorrected Joshi model. Only the vertical term differs: it uses
            // beta rather than beta², and an Rw scaled by beta/(beta + 1).
            double a = L / 2 * Math.Sqrt(0.5 + Math.Sqrt(0.25 + Math.Pow(2 * Re / L, 4)));
            double A = (a + Math.Sqrt(Math.Pow(a, 2) - Math.Pow(L / 2, 2))) / (L / 2);
            var beta = Math.Sqrt(Kxy / Kz);
            var J = Kxy * h / (141.2 * Bl * Ul * (Math.Log(A) + beta * h / L * Math.Log(beta * h / (Rw * (beta + 1)))));
            ProductionBounds.ProductivityIndex.Validate(J, "result");
            return J;
        }

        /// <summary>
        /// Calculate productivity index based on Renard/Dupuy's model assuming an infinite conductivity line source of constant strength
        /// </summary>
        /// <param name="L">Well length in ft</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="Re">Drainage radius in ft</param>
        /// <param name="h">Formation thiclness in ft</param>
        /// <param name="Kz">Effective permeability in z direction in md</param>
        /// <param name="Kxy">Effective permeability in xy direction in md</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        public static double ProductivityIndexByRD(double L, double Rw, double Re, double h, double Kz,
            double Kxy, double Bl, double Ul)
        {
            ProductionBounds.LengthPositive.Validate(L);
            ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw);
            ProductionBounds.DrainageRadius.Validate(Re);
            ReservoirLengthBounds.FormationThicknessPositive.Validate(h);
            PermeabilityBounds.Positive.Validate(Kxy);
            PermeabilityBounds.Positive.Validate(Kz);
            ProductionBounds.FormationVolumeFactor.Validate(Bl);
            PtaFluidBounds.Viscosity.Validate(Ul);

            var J = 0.00708 * h * Kxy / (Ul * Bl);
            double beta = Math.Sqrt(Kxy / Kz);
            // Effective wellbore radius for vertical anisotropy. It equals Rw when Kxy = Kz (beta
            // = 1).
            double newRw = (1 + beta) * Rw / (2 * beta);
            double a = L / 2 * Math.Sqrt(0.5 + Math.Sqrt(0.25 + Math.Pow(2 * Re / L, 4)));
            // acosh(2a/L) = ln(2a/L + sqrt((2a/L)² − 1)), which is the same value as Joshi's
            // ln(A). Since a ≥ L/2, the argument is at least 1.
            J /= Trig.Acosh(2 * a / L) + beta * h / L * Math.Log(h / (2 * Math.PI * newRw));
            ProductionBounds.ProductivityIndex.Validate(J, "result");
            return J;
        }

        /// <summary>
        /// Calculate productivity index based on Economides' steady-state solution
        /// </summary>
        /// <param name="L">Well length in ft</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="Xe">Reservoir x-direction length in ft</param>
        /// <param name="Ye">Reservoir y-direction length in ft</param>
        /// <param name="h">Formation thiclness in ft</param>
        /// <param name="Kx">Effective permeability in x direction in md</param>
        /// <param name="Ky">Effective permeability in y direction in md</param>
        /// <param name="Kz">Effective permeability in z direction in md</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        /// <remarks>The well is placed at the middle of the formation, <c>Zw = h / 2</c>.</remarks>
        /// <seealso cref="ProductivityIndexByEconomides(double, double, double, double, double, double, double, double, double, double, double, double)"/>
        public static double ProductivityIndexByEconomidesCentered(double L, double Rw,
            double Xe, double Ye, double h, double Kx, double Ky, double Kz, double Bl, double Ul)
        {
            // For positive h, h/2 lies strictly inside (0, h), so the well-position check in the
            // overload always passes.
            return ProductivityIndexByEconomides(L, Rw, Xe, Ye, h, Kx, Ky, Kz, Bl, Ul, h / 2);
        }

        /// <summary>
        /// Calculate productivity index based on Economides' steady-state solution
        /// </summary>
        /// <param name="L">Well length in ft</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="Xe">Reservoir x-direction length in ft</param>
        /// <param name="Ye">Reservoir y-direction length in ft</param>
        /// <param name="h">Formation thickness in ft</param>
        /// <param name="Kx">Effective permeability in x direction in md</param>
        /// <param name="Ky">Effective permeability in y direction in md</param>
        /// <param name="Kz">Effective permeability in z direction in md</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <param name="Zw">Horizontal well center distance from top boundary in ft</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        /// <remarks>The shape factor is interpolated from a table, entered with the natural
        /// logarithm of the permeability-corrected aspect ratio <c>Ye/Xe·sqrt(Kx/Ky)</c> and the
        /// dimensionless horizontal-well length ratio <c>L/Xe</c>. <paramref name="Zw" /> must lie
        /// strictly between 0 and <paramref name="h" />.</remarks>
        /// <seealso cref="ProductivityIndexByEconomidesCentered(double, double, double, double, double, double, double, double, double, double)"/>
        public static double ProductivityIndexByEconomides(double L, double Rw,
            double Xe, double Ye, double h, double Kx, double Ky, double Kz, double Bl, double Ul, double Zw)
        {
            ProductionBounds.LengthPositive.Validate(L);
            ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw);
            ProductionBounds.LengthPositive.Validate(Xe);
            ProductionBounds.LengthPositive.Validate(Ye);
            ReservoirLengthBounds.FormationThicknessPositive.Validate(h);
            PermeabilityBounds.Positive.Validate(Kx);
            PermeabilityBounds.Positive.Validate(Ky);
            PermeabilityBounds.Positive.Validate(Kz);
            ProductionBounds.FormationVolumeFactor.Validate(Bl);
            PtaFluidBounds.Viscosity.Validate(Ul);
            ProductionBounds.Length.Validate(Zw);

            // Keeping L ≤ Xe holds L/Xe at or below 1.00, the last column of every table row.
            if (L > Xe)
            {
                throw new ArgumentOutOfRangeException(nameof(L),
                    L, $"Well length ({L} ft) cannot exceed drainage extent ({Xe} ft)");
            }
            // The bounds are strict because the formula takes log(sin(π·Zw/h)). At Zw = 0 that is
            // log(0), and near Zw = h it grows without bound.
            if (Zw <= 0 || Zw >= h)
            {
                throw new ArgumentOutOfRangeException(nameof(Zw),
                    Zw, $"Well position ({Zw} ft) must be between 0 and formation thickness ({h} ft)");
            }

            // Table lookup with the aspect ratio corrected for horizontal anisotropy
            double Xe_c = ShapeFactorAt(Math.Log(Ye / Xe * Math.Sqrt(Kx / Ky)), L / Xe);
            // This overload takes no skin argument and always passes S = 0.
            return EconomidesProductivityIndex(L, Rw, Xe, h, Kx, Ky, Kz, Bl, Ul, Zw, Xe_c, 0);
        }
        
        /// <summary>
        /// Calculate productivity index based on Economides' steady-state solution
        /// </summary>
        /// <param name="L">Well length in ft</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="Xe">Reservoir length in ft</param>
        /// <param name="h">Formation thickness in ft</param>
        /// <param name="Kx">Effective permeability in x direction in md</param>
        /// <param name="Ky">Effective permeability in y direction in md</param>
        /// <param name="Kz">Effective permeability in z direction in md</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <param name="Zw">Horizontal well z-direction distance from top boundary in ft</param>
        /// <param name="Ch">Horizontal well geometric factor</param>
        /// <param name="S">Skin factor</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        public static double ProductivityIndexByEconomides(double L, double Rw,
            double Xe, double h, double Kx, double Ky, double Kz, double Bl, double Ul, double Zw, double Ch, double S)
        {
            ProductionBounds.LengthPositive.Validate(L);
            ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw);
            ProductionBounds.LengthPositive.Validate(Xe);
            ReservoirLengthBounds.FormationThicknessPositive.Validate(h);
            PermeabilityBounds.Positive.Validate(Kx);
            PermeabilityBounds.Positive.Validate(Ky);
            PermeabilityBounds.Positive.Validate(Kz);
            ProductionBounds.FormationVolumeFactor.Validate(Bl);
            PtaFluidBounds.Viscosity.Validate(Ul);
            ProductionBounds.Length.Validate(Zw);

            if (L > Xe)
            {
                throw new ArgumentOutOfRangeException(nameof(L),
                    L, $"Well length ({L} ft) cannot exceed drainage extent ({Xe} ft)");
            }
            if (Zw <= 0 || Zw >= h)
            {
                throw new ArgumentOutOfRangeException(nameof(Zw),
                    Zw, $"Well position ({Zw} ft) must be between 0 and formation thickness ({h} ft)");
            }
            // Written as !(Ch > 0) so that NaN is rejected along with zero and negative values.
            if (!(Ch > 0))
            {
                throw new ArgumentOutOfRangeException(nameof(Ch),
                    Ch, "Shape factor must be positive");
            }

            return EconomidesProductivityIndex(L, Rw, Xe, h, Kx, Ky, Kz, Bl, Ul, Zw, Ch, S);
        }

        /// <summary>
        /// Economides' steady-state productivity index with the shape factor supplied
        /// directly.
        /// </summary>
        private static double EconomidesProductivityIndex(double L, double Rw,
            double Xe, double h, double Kx, double Ky, double Kz, double Bl, double Ul,
            double Zw, double Ch, double S)
        {
            // KcTerm is the geometric mean of the three permeabilities. When Kx = Ky = Kz = K, it
            // is K and every scaled length below equals its input: n = L, rw2 = Rw, xe2 = Xe, h2 =
            // h.
            double KcTerm = Math.Cbrt(Kx * Ky * Kz);
            double AnisoRatio = Math.Sqrt(Math.Sqrt(Kx * Ky) / Kz);
            double Ky_ratio = Math.Sqrt(Math.Sqrt(Ky / Kx));
            double n = L * Math.Pow(AnisoRatio, -1.0 / 3.0) * Ky_ratio;
            double rw2 = Rw * Math.Pow(AnisoRatio, 2.0 / 3.0) / 2 * (1 / (AnisoRatio * Ky_ratio) + 1);
            double xe2 = Xe * Math.Sqrt(Ky * Kz) / KcTerm;
            double h2 = h * Math.Sqrt(Kx * Ky) / KcTerm;
            double sum = Math.Log(h2 / (2 * Math.PI * rw2)) - h2 / (6 * n);
            double a = Zw / h;
            // For a centred well (a = 0.5) both parts vanish: 1 − 0.5 − 0.5 = 0 and log(sin(π/2))
            // = 0. In that case b = 0 and only off-centre wells pick up this term.
            double b = h2 / n * (2 * a - 0.5 * Math.Pow(2 * a, 2) - 0.5) - Math.Log(Math.Sin(Math.PI * a));
            sum += b;
            double denominator = xe2 * Ch / (4 * Math.PI * h2) + xe2 / (2 * Math.PI * n) * sum;
            // 887.22 is close to 2π × 141.2. Skin enters the denominator with the same xe2/(2π·n)
            // weight as the partial-penetration sum.
            double J = KcTerm * xe2 / (887.22 * Bl * Ul * (denominator + xe2 / (2 * Math.PI * n) * S));
            ProductionBounds.ProductivityIndex.Validate(J, "result");
            return J;
        }

        /// <summary>
        /// Calculate the Economides steady-state shape factor, interpolated from a table.
        /// The first lookup key is the natural logarithm of the reservoir aspect ratio Ye/Xe,
        /// and the second key is the dimensionless horizontal-well length ratio L/Xe.
        /// </summary>
        /// <param name="Xe">Reservoir x-direction length in ft</param>
        /// <param name="Ye">Reservoir y-direction length in ft</param>
        /// <param name="L">Horizontal-well length in ft</param>
        /// <returns>The interpolated Economides shape factor</returns>
        public static double EconomidesShapeFactor(double Xe, double Ye, double L)
        {
            ProductionBounds.LengthPositive.Validate(Xe);
            ProductionBounds.LengthPositive.Validate(Ye);
            ProductionBounds.LengthPositive.Validate(L);
            // Only the plain Ye/Xe ratio is used here, with no permeability correction.
            return ShapeFactorAt(Math.Log(Ye / Xe), L / Xe);
        }

        /// <summary>
        /// Shape factor for a reservoir aspect ratio given by <paramref name="lnAspect"/> and
        /// a horizontal-well length/reservoir length ratio of <paramref name="lRatio"/>.
        /// </summary>
        private static double ShapeFactorAt(double lnAspect, double lRatio)
        {
            // Aspect ratios outside the table are clamped to the first or last row, with no
            // extrapolation. The same applies to L/Xe within each row.
            if (lnAspect <= ShapeFactorTable[0].LnYeOverXe)
            {
                return InterpolateRow(ShapeFactorTable[0], lRatio);
            }
            if (lnAspect >= ShapeFactorTable[^1].LnYeOverXe)
            {
                return InterpolateRow(ShapeFactorTable[^1], lRatio);
            }
            // This requires the rows to be sorted by ascending LnYeOverXe. Because lnAspect lies
            // strictly between the first and last keys, the scan stops at index 1 to ^1.
            int j = 1;
            while (ShapeFactorTable[j].LnYeOverXe < lnAspect) j++;
            var lo = ShapeFactorTable[j - 1];
            var hi = ShapeFactorTable[j];
            double w = (lnAspect - lo.LnYeOverXe) / (hi.LnYeOverXe - lo.LnYeOverXe);
            // Each bracketing row is first interpolated at lRatio on its own columns, then the two
            // results are blended linearly in ln(Ye/Xe). Rows may therefore have different column
            // sets. Example: Ye/Xe = 1.5 gives ln ≈ 0.405, between ln 1 = 0 and ln 2 ≈ 0.693, so w
            // ≈ 0.585.
            return InterpolateRow(lo, lRatio) + w * (InterpolateRow(hi, lRatio) - InterpolateRow(lo, lRatio));
        }

        /// <summary>
        /// Linearly interpolate the shape factor of a single table row at the
        /// horizontal-well length ratio <paramref name="lRatio"/>.
        /// </summary>
        private static double InterpolateRow(ShapeFactorRow row, double lRatio)
        {
            var lOverXe = row.LOverXe;
            var values = row.Ch;
            // L/Xe below 0.25 or above 1.00 returns the end value of the row.
            if (lRatio <= lOverXe[0]) return values[0];
            if (lRatio >= lOverXe[^1]) return values[^1];
            int jj = 1;
            while (lOverXe[jj] < lRatio) jj++;
            // Example on the ln(0.25) row at lRatio = 0.6: this falls between 0.50 and 0.75, so w
            // = 0.4 and the result is 2.09 + 0.4·(1.00 − 2.09) ≈ 1.65.
            double w = (lRatio - lOverXe[jj - 1]) / (lOverXe[jj] - lOverXe[jj - 1]);
            return values[jj - 1] + w * (values[jj] - values[jj - 1]);
        }

        // Table columns are the dimensionless horizontal-well length/ratio L/Xe; rows give
        // the reservoir aspect ratio as its natural logarithm, ln(Ye/Xe).
        private sealed record ShapeFactorRow(double LnYeOverXe,
            double[] LOverXe, double[] Ch);

        /// <summary>
        /// Rows must stay in ascending LnYeOverXe order. In each row, LOverXe must ascend and match
        /// Ch in length. The ln(1.00) row has an extra column at 0.40.
        /// </summary>
        private static readonly ShapeFactorRow[] ShapeFactorTable =
        {
            new(Math.Log(0.25), new[] { 0.25, 0.50, 0.75, 1.00 }, new[] { 3.77, 2.09, 1.00, 0.26 }),
            new(Math.Log(0.50), new[] { 0.25, 0.50, 0.75, 1.00 }, new[] { 3.19, 1.80, 1.02, 0.52 }),
            new(Math.Log(1.00), new[] { 0.25, 0.40, 0.50, 0.75, 1.00 }, new[] { 3.55, 2.64, 2.21, 1.49, 1.04 }),
            new(Math.Log(2.00), new[] { 0.25, 0.50, 0.75, 1.00 }, new[] { 4.59, 3.26, 2.53, 2.09 }),
            new(Math.Log(4.00), new[] { 0.25, 0.50, 0.75, 1.00 }, new[] { 6.69, 5.35, 4.63, 4.18 }),
        };
    }
}
