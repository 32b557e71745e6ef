using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Gas viscosity estimation using the Lee, Gonzalez, and Eakin (1966) correlation.
/// </summary>
public static class GasViscosity
{
    /// <summary>
    /// Estimate gas viscosity using the Lee, Gonzalez, and Eakin (1966) correlation.
    /// </summary>
    /// <param name="rhoG">
    /// Gas density in g/cm³.
    /// </param>
    /// <param name="apparentMolecularWeight">
    /// Apparent molecular weight (lb/lb-mol).
    /// </param>
    /// <param name="T">
    /// Absolute temperature.
    /// </param>
    /// <returns>
    /// Estimated gas viscosity in cP.
    /// </returns>
    public static Viscosity ByLGE(Density rhoG, MolecularWeight apparentMolecularWeight, Temperature T)
    {
        DensityBounds.Gas.Validate(rhoG, nameof(rhoG));
        Validate.That(apparentMolecularWeight.GPerMol, nameof(apparentMolecularWeight) + "." + nameof(apparentMolecularWeight.GPerMol)).IsPositive();
        TemperatureBounds.AnyRankine.Validate(T, nameof(T));

        // Temperature and molecular-weight term in units of 1e-4 cP. Example: M 20 at 660 °R gives
        // about 131.1.
        double mu = ((9.379 + 0.01607 * apparentMolecularWeight.GPerMol) * Math.Pow(T.DegR, 1.5))
             / (209.2 + 19.26 * apparentMolecularWeight.GPerMol + T.DegR);

        // X depends only on T and M, not on density. For the example it is about 5.144.
        double X = 3.448 + (986.4 / T.DegR) + 0.01009 * apparentMolecularWeight.GPerMol;

        // Y is derived from X, so a change to X's coefficients also shifts the exponent. For the
        // example Y ≈ 1.303.
        double Y = 2.447 - 0.2224 * X;


        // μ = K·1e-4·exp(X·ρ^Y). At ρ 0.1006 g/cm³ the example gives 0.01311 × 1.2945 ≈ 0.0170 cP.
        Viscosity result = Viscosity.FromCP(((mu * 0.0001) * Math.Exp(X * Math.Pow(rhoG.GPerCm3, Y))));
        ViscosityBounds.Gas.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Takes terms precomputed for repeated densities at one T and M. T and M are only
    /// bounds-checked here, and nothing ties terms to them.
    /// </summary>
    internal static Viscosity ByLGE(
        Density rhoG,
        MolecularWeight apparentMolecularWeight,
        Temperature T,
        LgeTemperatureTerms terms)
    {
        DensityBounds.Gas.Validate(rhoG, nameof(rhoG));
        Validate.That(
                apparentMolecularWeight.GPerMol,
                nameof(apparentMolecularWeight) + "." + nameof(apparentMolecularWeight.GPerMol))
            .IsPositive();

        TemperatureBounds.AnyRankine.Validate(T, nameof(T));

        Viscosity result =
            Viscosity.FromCP(
                terms.A * 0.0001 *
                Math.Exp(terms.B * Math.Pow(rhoG.GPerCm3, terms.C)));

        ViscosityBounds.Gas.Validate(result, nameof(result));

        return result;
    }
    /// <summary>
    /// A, B and C are K, X and Y of ByLGE. The coefficients must stay identical so both overloads
    /// agree.
    /// </summary>
    internal readonly record struct LgeTemperatureTerms(
        double A,
        double B,
        double C)
    {
        /// <summary>
        /// No input checks here. Validation happens in the ByLGE overload that consumes the terms.
        /// </summary>
        public static LgeTemperatureTerms At(
            Temperature T,
            MolecularWeight apparentMolecularWeight)
        {
            double A =
                ((9.379 + 0.01607 * apparentMolecularWeight.GPerMol) *
                 Math.Pow(T.DegR, 1.5))
                /
                (209.2
                 + 19.26 * apparentMolecularWeight.GPerMol
                 + T.DegR);

            double B =
                3.448 + 986.4 / T.DegR
                  + 0.01009 * apparentMolecularWeight.GPerMol;

            double C = 2.447 - 0.2224 * B;

            return new LgeTemperatureTerms(A, B, C);
        }
    }

    /// <summary>
    /// Estimate gas viscosity using the Lee, Gonzalez, and Eakin (1966) correlation.
    /// </summary>
    /// <param name="rhoG">
    /// Gas density in g/cm³.
    /// </param>
    /// <param name="apparentMolecularWeight">
    /// Apparent molecular weight (lb/lb-mol).
    /// </param>
    /// <param name="T">
    /// Absolute temperature.
    /// </param>
    /// <returns>
    /// Estimated gas viscosity in cP.
    /// </returns>
    public static Viscosity ByLGEOriginal(Density rhoG, MolecularWeight apparentMolecularWeight, Temperature T)
    {
        DensityBounds.Gas.Validate(rhoG, nameof(rhoG));
        Validate.That(apparentMolecularWeight.GPerMol, nameof(apparentMolecularWeight) + "." + nameof(apparentMolecularWeight.GPerMol)).IsPositive();
        TemperatureBounds.AnyRankine.Validate(T, nameof(T));

        // Rounded coefficients, so results differ slightly from ByLGE for the same inputs.
        double mu = ((9.4 + 0.02 * apparentMolecularWeight.GPerMol) * Math.Pow(T.DegR, 1.5))
                         / (209.0 + 19.0 * apparentMolecularWeight.GPerMol + T.DegR);

        double X = 3.5 + (986.0 / T.DegR) + 0.01 * apparentMolecularWeight.GPerMol;

        double Y = 2.4 - 0.2 * X;

        Viscosity result = Viscosity.FromCP(((mu * 0.0001) * Math.Exp(X * Math.Pow(rhoG.GPerCm3, Y))));
        ViscosityBounds.Gas.Validate(result, nameof(result));
        return result;
    }


    /// <summary>
    /// Estimate gas viscosity using the Lee–Gonzalez–Eakin correlation and the calculated
    /// gas compressibility factor (z-factor).
    /// </summary>
    /// <param name="zFactor">Gas compressibility factor.</param>
    /// <param name="apparentMolecularWeight">Apparent molecular weight.</param>
    /// <param name="P">Absolute pressure.</param>
    /// <param name="T">Absolute temperature.</param>
    /// <returns>Dynamic gas viscosity in centipoise.</returns>
    public static Viscosity ByLGE2(
        GasCompressibilityFactor zFactor,
        MolecularWeight apparentMolecularWeight,
        Pressure P,
        Temperature T)
    {
        // Density comes from the real-gas equation, which validates P, T, M and z.
        Density rhoG = GasDensity.Equation(P, T, apparentMolecularWeight, zFactor);
        Viscosity result = ByLGE(rhoG, apparentMolecularWeight, T);
        ViscosityBounds.Gas.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Estimate gas viscosity using the Lee–Gonzalez–Eakin correlation and the calculated
    /// gas compressibility factor (z-factor), accepting specific gravity instead of molecular weight.
    /// </summary>
    /// <param name="zFactor">Gas compressibility factor.</param>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="P">Absolute pressure.</param>
    /// <param name="T">Absolute temperature.</param>
    /// <returns>Dynamic gas viscosity in centipoise.</returns>
    public static Viscosity ByLGE3(
        GasCompressibilityFactor zFactor,
        GasSpecificGravity SGgas,
        Pressure P,
        Temperature T)
    {
        // Apparent molecular weight is derived from gravity, so the caller supplies only SG.
        MolecularWeight apparentMW = MolecularWeight.AparrentMolecularWeight(SGgas);
        Viscosity result = ByLGE2(zFactor, apparentMW, P, T);
        ViscosityBounds.Gas.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Estimate gas viscosity using the Lee–Gonzalez–Eakin correlation and the calculated
    /// gas compressibility factor (z-factor), computing z from the DAK correlation internally.
    /// </summary>
    /// <param name="SGgas">Gas specific gravity.</param>
    /// <param name="P">Absolute pressure.</param>
    /// <param name="T">Absolute temperature.</param>
    /// <returns>Dynamic gas viscosity in centipoise.</returns>
    public static Viscosity ByLGE4(
        GasSpecificGravity SGgas,
        Pressure P,
        Temperature T)
    {
        // z is solved from the same SG, P and T that are passed on, so viscosity and density stay
        // consistent.
        GasCompressibilityFactor zFactor = GasZFactor.ByDranchukAbouKassem(SGgas, P, T);
        return ByLGE3(zFactor, SGgas, P, T);
    }
}
