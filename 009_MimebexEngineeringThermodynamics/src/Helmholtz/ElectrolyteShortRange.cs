using System.Runtime.CompilerServices;

using Mimebex.Engineering.Thermodynamics.Electrolyte;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// Electrolyte CPA short-range interaction term.
/// </summary>
/// <remarks>
/// <para>
/// The term is <c>alpha = 2 * x_ref * sum_ion x_i eps_i(T) / (T * (1 - rho * nu))</c>,
/// where <c>x_ref</c> is the summed mole fraction of the neutral species and
/// <c>nu = 3.153185528416608e+23 * sum_i x_i sigma_i^3</c> is the packing volume
/// (pi/6 times Avogadro's number times the mean cubed diameter).
/// </para>
/// <para>
/// The free-volume factor <c>1 - rho * nu</c> is clamped from below; once it is
/// clamped, the density derivatives are reported as zero.
/// </para>
/// </remarks>
internal sealed class ElectrolyteShortRange
{
    /// <summary>Lower bound on <c>1 - rho * 3.153185528416608e+23*sum x_i sigma_i^3</c>.</summary>
    private const double MinimumFreeVolume = 1.0e-2;

    private readonly IonSpecies[] _ions;
    private readonly double[] _sigmaCubed;
    private readonly bool[] _isIon;

    /// <summary>
    /// Builds the per-component packing data from the system's components.
    /// </summary>
    public ElectrolyteShortRange(IReadOnlyList<Component> components)
    {
        ArgumentNullException.ThrowIfNull(components);

        int n = components.Count;
        _ions = new IonSpecies[n];
        _sigmaCubed = new double[n];
        _isIon = new bool[n];

        for (int i = 0; i < n; ++i)
        {
            Component component = components[i];

            if (component.Kind != ComponentKind.Ion)
            {
                SolventSpecies solvent;

                // A neutral species missing from the solvent data keeps a zero diameter, so it
                // counts toward x_ref but adds nothing to packing.
                if (SolventData.TryGet(component.Name, out solvent))
                {
                    _sigmaCubed[i] = double.Pow(solvent.DiameterAngstrom * 1.0e-10, 3.0);
                }

                continue;
            }

            IonSpecies ion;

            if (!IonData.TryGet(component.Name, out ion))
            {
                throw new ComponentNotInModelException(
                    component.Name,
                    "electrolyte CPA",
                    IonData.QualifiedIonNames);
            }

            _isIon[i] = true;
            _ions[i] = ion;
            _sigmaCubed[i] = double.Pow(ion.DiameterAngstrom * 1.0e-10, 3.0);
        }
    }
    /// <summary>
    /// Packing, potential and density terms evaluated at one state.
    /// </summary>
    /// <param name="Alpha">Value of the short-range term.</param>
    /// <param name="DAlphaDRho">First derivative with respect to density.</param>
    /// <param name="D2AlphaDRho2">Second derivative with respect to density.</param>
    /// <param name="DAlphaDT">First derivative with respect to temperature.</param>
    /// <param name="D2AlphaDT2">Second derivative with respect to temperature.</param>
    /// <param name="D2AlphaDRhoT">Mixed derivative with respect to density and temperature.</param>
    public readonly record struct Term(
        double Alpha,
        double DAlphaDRho,
        double D2AlphaDRho2,
        double DAlphaDT,
        double D2AlphaDT2,
        double D2AlphaDRhoT);
    /// <summary>
    /// Evaluates the term and its temperature and density derivatives.
    /// </summary>
    public Term Evaluate(double T, double rho, ReadOnlySpan<double> x)
    {
        double nuReference = 0.0;
        double epsSum = 0.0;
        double dEpsSumDT = 0.0;
        double sigmaCubedSum = 0.0;

        // Neutral species make up the reference fraction; ions contribute
        // their interaction energies and temperature slopes.
        for (int j = 0; j < x.Length; ++j)
        {
            // x must not be longer than the component list given to the constructor.
            sigmaCubedSum += x[j] * _sigmaCubed[j];

            if (!_isIon[j])
            {
                nuReference += x[j];

                continue;
            }

            epsSum += x[j] * _ions[j].InteractionEnergy(T);
            dEpsSumDT += x[j] * _ions[j].InteractionEnergySlope;
        }

        // For a 3 Å diameter, sigma^3 = 2.7e-29 m^3 and nu is about 8.51e-6 per mole, so at rho =
        // 55000 the depletion is about 0.532.
        double nu = 3.153185528416608e+23 * sigmaCubedSum;
        double depletion = 1.0 - rho * nu;
        // At that nu, the clamp engages above rho of about 116300.
        bool freeVolumeCollapsed = depletion < MinimumFreeVolume;

        if (freeVolumeCollapsed)
        {
            depletion = MinimumFreeVolume;
        }

        // T must be nonzero.
        double alphaReference = 2.0 * nuReference * epsSum / T;
        double alpha = alphaReference / depletion;
        // Once clamped, the depletion no longer depends on rho, so every density derivative is
        // zero while the value itself stays finite.
        double dAlphaDRho = freeVolumeCollapsed ? 0.0 : alphaReference * nu / (depletion * depletion);
        double d2AlphaDRho2 = freeVolumeCollapsed ? 0.0 : 2.0 * alphaReference * nu * nu / (depletion * depletion * depletion);
        // Temperature derivatives still use the clamped depletion, because the depletion does not
        // depend on T.
        double dAlphaDT = 2.0 * nuReference * (dEpsSumDT / T - epsSum / (T * T)) / depletion;
        // The slope is read without T, so the energy's second temperature derivative is taken as
        // zero here.
        double d2AlphaDT2 = 2.0 * nuReference * (2.0 * epsSum / (T * T * T) - 2.0 * dEpsSumDT / (T * T)) / depletion;
        double d2AlphaDRhoT = freeVolumeCollapsed ? 0.0 : 2.0 * nuReference * nu * (dEpsSumDT / T - epsSum / (T * T)) / (depletion * depletion);

        return new Term(alpha, dAlphaDRho, d2AlphaDRho2, dAlphaDT, d2AlphaDT2, d2AlphaDRhoT);
    }

    /// <summary>
    /// Adds the derivative of the term with respect to each mole fraction to
    /// <paramref name="dAlphaDx"/>.
    /// </summary>
    public void CompositionDerivatives(
        double T,
        double rho,
        ReadOnlySpan<double> x,
        Span<double> dAlphaDx)
    {
        double epsSum = 0.0;
        double nuReference = 0.0;
        double sigmaCubedSum = 0.0;

        for (int j = 0; j < x.Length; ++j)
        {
            sigmaCubedSum += x[j] * _sigmaCubed[j];

            if (!_isIon[j])
            {
                nuReference += x[j];
                continue;
            }

            epsSum += x[j] * _ions[j].InteractionEnergy(T);
        }

        double nu = 3.153185528416608e+23 * sigmaCubedSum;
        double depletion = 1.0 - rho * nu;
        bool freeVolumeCollapsed = depletion < MinimumFreeVolume;

        if (freeVolumeCollapsed)
        {
            depletion = MinimumFreeVolume;
        }

        // This adds to dAlphaDx rather than overwriting it, so the caller must clear it first; it
        // must be at least as long as x.
        for (int k = 0; k < x.Length; ++k)
        {
            double dNu = 3.153185528416608e+23 * rho * _sigmaCubed[k];
            // A neutral k changes only x_ref, giving epsSum; an ion k changes only the energy sum,
            // giving x_ref times its own energy.
            double numerator = _isIon[k] ? nuReference * _ions[k].InteractionEnergy(T) : epsSum;

            if (!freeVolumeCollapsed)
            {
                // The packing part is dropped when clamped, matching the zero density slopes in
                // Evaluate.
                numerator += nuReference * epsSum * dNu / depletion;
            }

            dAlphaDx[k] += 2.0 * numerator / (T * depletion);
        }
    }
}
