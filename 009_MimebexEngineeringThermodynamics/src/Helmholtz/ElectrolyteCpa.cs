using Mimebex.Engineering.Thermodynamics.Electrolyte;
using Mimebex.Engineering.Thermodynamics.Models;

using static Mimebex.Engineering.Thermodynamics.Electrolyte.DebyeHuckelBorn;

namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// Electrolyte CPA: SRK-CPA over every body, ions included with their tabulated SRK parameters,
/// plus the ion–solvent short-range term, the Debye–Hückel long-range term and the Born solvation
/// term.
/// </summary>
/// <remarks>
/// <para>
/// The Debye–Hückel term is αᴰᴴ = −(e²N_A κ / (12π ε₀ ε_r R T)) Σᵢ xᵢ zᵢ² χ(κ dᵢ), with
/// κ² = e² N_A² ρ Σᵢ xᵢ zᵢ² / (ε₀ ε_r R T), dᵢ the ion diameter and χ the Debye screening factor
/// (<see cref="DebyeHuckelBorn.ScreeningFactor"/>). The Born term is
/// <see cref="DebyeHuckelBorn.BornSolvation"/> per mole of mixture. ε_r is the salt-free,
/// mole-fraction-weighted mean of the solvents' dielectric constants.
/// </para>
/// <para>
/// The temperature and density derivatives of the two electrostatic terms are central differences
/// of their analytic value; their composition derivatives are analytic.
/// </para>
/// </remarks>
public sealed class ElectrolyteCpa : IResidualHelmholtzModel
{
    /// <summary>Relative step of the central differences in T and ρ.</summary>
    private const double Step = 1e-4;

    private readonly Cpa _cpa;
    private readonly ElectrolyteShortRange _shortRange;
    private readonly IonSpecies?[] _ions;
    private readonly SolventSpecies?[] _solvents;
    private readonly bool _hasIons;

    public ElectrolyteCpa(IReadOnlyList<Component> components)
    {
        ArgumentNullException.ThrowIfNull(components);
        _cpa = new Cpa(components);
        // The short-range term rejects an ion without tabulated data.
        _shortRange = new ElectrolyteShortRange(components);

        int n = components.Count;
        _ions = new IonSpecies?[n];
        _solvents = new SolventSpecies?[n];
        for (int i = 0; i < n; i++)
        {
            if (components[i].Kind == ComponentKind.Ion)
            {
                _ions[i] = IonData.Get(components[i].Name);
                _hasIons = true;
            }
            else if (SolventData.TryGet(components[i].Name, out var solvent))
            {
                _solvents[i] = solvent;
            }
        }

        if (_hasIons && Array.TrueForAll(_solvents, s => s is null))
            throw new ArgumentException(
                "Ions need a solvent with dielectric data: one of " + string.Join(", ", SolventData.QualifiedSolventNames) + ".",
                nameof(components));
    }

    public int ComponentCount => _cpa.ComponentCount;

    public ResidualHelmholtz Evaluate(double T, double rho, ReadOnlySpan<double> x)
    {
        var cpa = _cpa.Evaluate(T, rho, x);
        var sr = _shortRange.Evaluate(T, rho, x);

        double alpha = cpa.Alpha + sr.Alpha;
        double rhoAlphaRho = cpa.RhoAlphaRho + rho * sr.DAlphaDRho;
        double rho2AlphaRhoRho = cpa.Rho2AlphaRhoRho + rho * rho * sr.D2AlphaDRho2;
        double tAlphaT = cpa.TAlphaT + T * sr.DAlphaDT;
        double t2AlphaTT = cpa.T2AlphaTT + T * T * sr.D2AlphaDT2;
        double rhoTAlphaRhoT = cpa.RhoTAlphaRhoT + rho * T * sr.D2AlphaDRhoT;

        if (_hasIons && rho > 0.0)
        {
            double h = Step * rho, k = Step * T;
            double f = Electrostatic(T, rho, x);
            double fUp = Electrostatic(T, rho + h, x), fDown = Electrostatic(T, rho - h, x);
            double fHot = Electrostatic(T + k, rho, x), fCold = Electrostatic(T - k, rho, x);
            double cross = (Electrostatic(T + k, rho + h, x) - Electrostatic(T - k, rho + h, x)
                          - Electrostatic(T + k, rho - h, x) + Electrostatic(T - k, rho - h, x)) / (4.0 * h * k);

            alpha += f;
            rhoAlphaRho += rho * (fUp - fDown) / (2.0 * h);
            rho2AlphaRhoRho += rho * rho * (fUp - 2.0 * f + fDown) / (h * h);
            tAlphaT += T * (fHot - fCold) / (2.0 * k);
            t2AlphaTT += T * T * (fHot - 2.0 * f + fCold) / (k * k);
            rhoTAlphaRhoT += rho * T * cross;
        }

        return new ResidualHelmholtz(alpha, rhoAlphaRho, rho2AlphaRhoRho, tAlphaT, t2AlphaTT, rhoTAlphaRhoT);
    }

    public void CompositionDerivatives(double T, double rho, ReadOnlySpan<double> x, Span<double> dAlphaDx)
    {
        // Cpa assigns every entry; the other terms add on top.
        _cpa.CompositionDerivatives(T, rho, x, dAlphaDx);
        _shortRange.CompositionDerivatives(T, rho, x, dAlphaDx);
        if (_hasIons && rho > 0.0)
            ElectrostaticCompositionDerivatives(T, rho, x, dAlphaDx);
    }

    public double ReducingDensity(ReadOnlySpan<double> x) => _cpa.ReducingDensity(x);

    /// <summary>ε_r and the salt-free solvent fraction it is weighted over.</summary>
    private (double Permittivity, double SolventFraction) Permittivity(double T, ReadOnlySpan<double> x)
    {
        double weighted = 0.0, total = 0.0, plain = 0.0;
        int count = 0;
        for (int i = 0; i < x.Length; i++)
        {
            if (_solvents[i] is not { } solvent) continue;
            double epsilon = solvent.DielectricConstant(T);
            weighted += x[i] * epsilon;
            total += x[i];
            plain += epsilon;
            count++;
        }
        // With no solvent present the solvents count equally, so the term stays defined.
        return total > 0.0 ? (weighted / total, total) : (plain / count, 0.0);
    }

    /// <summary>αᴰᴴ + αᴮᵒʳⁿ at one state.</summary>
    private double Electrostatic(double T, double rho, ReadOnlySpan<double> x)
    {
        double charge = 0.0;
        for (int i = 0; i < x.Length; i++)
            if (_ions[i] is { } ion) charge += x[i] * ion.Charge * ion.Charge;
        if (!(charge > 0.0)) return 0.0;

        double epsilon = Permittivity(T, x).Permittivity;
        double kappa = Kappa(T, rho, charge, epsilon);

        double screened = 0.0;
        var ions = new List<IonSpecies>();
        var moles = new List<double>();
        for (int i = 0; i < x.Length; i++)
        {
            if (_ions[i] is not { } ion) continue;
            screened += x[i] * ion.Charge * ion.Charge * ScreeningFactor(kappa * ion.DiameterAngstrom * 1e-10);
            ions.Add(ion);
            moles.Add(x[i]);
        }

        double debyeHuckel = -DebyeHuckelCoefficient(T) * kappa / epsilon * screened;
        return debyeHuckel + BornSolvation(T, epsilon, ions, moles);
    }

    /// <summary>Adds ∂(αᴰᴴ + αᴮᵒʳⁿ)/∂xₖ, each xₖ independent, to <paramref name="dAlphaDx"/>.</summary>
    private void ElectrostaticCompositionDerivatives(double T, double rho, ReadOnlySpan<double> x, Span<double> dAlphaDx)
    {
        int n = x.Length;
        double charge = 0.0, bornSum = 0.0;
        for (int i = 0; i < n; i++)
        {
            if (_ions[i] is not { } ion) continue;
            charge += x[i] * ion.Charge * ion.Charge;
            bornSum += x[i] * ion.Charge * ion.Charge / (ion.BornRadiusAngstrom * 1e-10);
        }
        if (!(charge > 0.0)) return;

        var (epsilon, solventFraction) = Permittivity(T, x);
        double kappa = Kappa(T, rho, charge, epsilon);
        double coefficient = DebyeHuckelCoefficient(T);
        double born = ElementaryChargeCoulomb * ElementaryChargeCoulomb * AvogadroPerMole
            / (8.0 * Math.PI * VacuumPermittivityFaradPerMetre * GasConstantJoulePerMoleKelvin * T);

        double screened = 0.0, screenedSlope = 0.0;
        for (int i = 0; i < n; i++)
        {
            if (_ions[i] is not { } ion) continue;
            double d = ion.DiameterAngstrom * 1e-10;
            double weight = x[i] * ion.Charge * ion.Charge;
            screened += weight * ScreeningFactor(kappa * d);
            screenedSlope += weight * ScreeningSlope(kappa * d) * d;
        }

        for (int k = 0; k < n; k++)
        {
            // ∂ε_r/∂xₖ is (εₖ − ε_r)/Σx_solvent for a solvent, zero otherwise.
            double dEpsilon = _solvents[k] is { } solvent && solventFraction > 0.0
                ? (solvent.DielectricConstant(T) - epsilon) / solventFraction
                : 0.0;
            double z2 = _ions[k] is { } ion ? ion.Charge * ion.Charge : 0.0;
            if (dEpsilon == 0.0 && z2 == 0.0) continue;

            double dKappa = 0.5 * kappa * (z2 / charge - dEpsilon / epsilon);
            double dScreened = screenedSlope * dKappa
                + (_ions[k] is { } own ? z2 * ScreeningFactor(kappa * own.DiameterAngstrom * 1e-10) : 0.0);
            double dDebyeHuckel = -coefficient * (dKappa / epsilon * screened
                                                 - kappa * dEpsilon / (epsilon * epsilon) * screened
                                                 + kappa / epsilon * dScreened);

            double dBorn = born * (-dEpsilon / (epsilon * epsilon)) * bornSum;
            if (_ions[k] is { } charged)
                dBorn += born * (1.0 / epsilon - 1.0) * z2 / (charged.BornRadiusAngstrom * 1e-10);

            dAlphaDx[k] += dDebyeHuckel + dBorn;
        }
    }

    /// <summary>κ in 1/m: κ² = e² N_A² ρ Σ xᵢzᵢ² / (ε₀ ε_r R T).</summary>
    private static double Kappa(double T, double rho, double charge, double epsilon) =>
        Math.Sqrt(ElementaryChargeCoulomb * ElementaryChargeCoulomb * AvogadroPerMole * AvogadroPerMole * rho * charge
                  / (VacuumPermittivityFaradPerMetre * epsilon * GasConstantJoulePerMoleKelvin * T));

    /// <summary>e² N_A / (12π ε₀ R T), in m.</summary>
    private static double DebyeHuckelCoefficient(double T) =>
        ElementaryChargeCoulomb * ElementaryChargeCoulomb * AvogadroPerMole
        / (12.0 * Math.PI * VacuumPermittivityFaradPerMetre * GasConstantJoulePerMoleKelvin * T);

    /// <summary>dχ/du = 3/(u(1 + u)) − 3χ/u, with the series −3/4 + 6u/5 for small u.</summary>
    private static double ScreeningSlope(double u) =>
        u < 1e-3 ? -0.75 + 1.2 * u : 3.0 / (u * (1.0 + u)) - 3.0 * ScreeningFactor(u) / u;
}
