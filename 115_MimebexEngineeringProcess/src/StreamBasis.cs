using System;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Process;

/// <summary>
/// Resolves the three quoting bases a stream can be given on into the molar rates the
/// thermodynamics flash consumes.
/// </summary>
internal static partial class StreamBasis
{
    /// <summary>
    /// Converts mass flows through the component molecular weights.
    /// </summary>
    /// <param name="package">The fluid package giving the weights.</param>
    /// <param name="temperature">The stream temperature, in kelvin.</param>
    /// <param name="pressure">The stream pressure, in pascals.</param>
    /// <param name="massFlows">The mass flow of each component, in kg/s.</param>
    /// <returns>The molar rate of each component, in mol/s.</returns>
    /// <exception cref="ArgumentException">
    /// The flow count is wrong, a component has no positive molecular weight, or the total
    /// flow is not positive.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">A flow is negative or not finite.</exception>
    internal static double[] MolarFromMass(
        IFluidPackage package,
        double temperature,
        double pressure,
        ReadOnlySpan<double> massFlows)
    {
        // The weights are fetched before the count check, so their length, not
        // package.Components.Count, sets how many mass flows are expected.
        var weights = ComponentWeights(package, temperature, pressure);

        if (massFlows.Length != weights.Length)
        {
            throw new ArgumentException(
                $"Expected {weights.Length} mass flows and got {massFlows.Length}.",
                nameof(massFlows));
        }

        var molar = new double[massFlows.Length];
        var total = 0.0;

        for (var i = 0; i < molar.Length; ++i)
        {
            var mass = massFlows[i];
            // NaN and both infinities are rejected. A zero flow for a single component is allowed.
            if (!double.IsFinite(mass) || mass < 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(massFlows),
                    mass,
                    $"Mass flow of {package.Components[i]} must be finite and non-negative.");
            }

            var weight = weights[i];
            // The negated comparison catches NaN, zero and negative weights. IsFinite catches
            // +infinity, which would otherwise give a zero molar rate with no error.
            if (!(weight > 0) || !double.IsFinite(weight))
            {
                throw new ArgumentException(
                    $"Component {package.Components[i]} has no positive molecular weight.");
            }

            // For example, a mass flow of 0.036 over a weight of 0.018 gives a molar rate of 2.
            molar[i] = mass / weight;
            total += molar[i];
        }

        // Zero flows are accepted one component at a time. Only a set whose molar total is not
        // positive, such as all zeros, is rejected.
        if (!(total > 0))
        {
            throw new ArgumentException("Total mass flow must be positive.", nameof(massFlows));
        }

        return molar;
    }

    /// <summary>
    /// Scales a set of mass fractions to mass flows.
    /// </summary>
    /// <param name="package">
    /// The fluid package whose component count the fractions must match.
    /// </param>
    /// <param name="totalMassFlow">The total mass flow, in kg/s.</param>
    /// <param name="massFractions">The fraction of <paramref name="totalMassFlow"/> carried by each component.</param>
    /// <returns>The mass flow of each component, in kg/s.</returns>
    /// <exception cref="ArgumentException">
    /// The fraction count is wrong, or the fractions do not sum to one.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The total mass flow is not positive and finite, or a fraction is not finite or is negative.
    /// </exception>
    /// <remarks>
    /// Mass fractions that do not already sum to one within <c>1e-6</c> are rejected rather
    /// than renormalized: an analysis that misses the closure is a measurement defect, and
    /// silently rescaling it hides that defect.
    /// </remarks>
    internal static double[] MassesFromFractions(
        IFluidPackage package,
        double totalMassFlow,
        ReadOnlySpan<double> massFractions)
    {
        if (massFractions.Length != package.Components.Count)
        {
            throw new ArgumentException(
                $"Expected {package.Components.Count} mass fractions and got {massFractions.Length}.",
                nameof(massFractions));
        }

        // The negated comparison rejects NaN, zero and negatives, and IsFinite rejects +infinity.
        if (!(totalMassFlow > 0) || !double.IsFinite(totalMassFlow))
        {
            throw new ArgumentOutOfRangeException(
                nameof(totalMassFlow),
                totalMassFlow,
                "Total mass flow must be finite and positive, [kg/s].");
        }

        var masses = new double[massFractions.Length];
        var sum = 0.0;

        for (var i = 0; i < masses.Length; ++i)
        {
            var fraction = massFractions[i];
            if (!double.IsFinite(fraction) || fraction < 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(massFractions),
                    fraction,
                    $"Mass fraction of {package.Components[i]} must be finite and non-negative.");
            }

            // For example, fractions 0.25 and 0.75 of 4 kg/s give 1 and 3 kg/s. The masses are
            // built before the closure check and are discarded if it fails.
            masses[i] = fraction * totalMassFlow;
            sum += fraction;
        }

        // The tolerance is absolute: a sum of 0.9999995 passes and 0.999998 fails. No rescaling is
        // done, so the returned masses may sum to totalMassFlow times anything within 1 ± 1e-6.
        if (Math.Abs(sum - 1.0) > 1e-6)
        {
            throw new ArgumentException(
                $"Mass fractions must sum to 1 within 1e-6 and are not renormalized. The sum is {sum:G10}.",
                nameof(massFractions));
        }

        return masses;
    }

    /// <summary>
    /// Converts standard volumetric flow through each component's pure molar volume at the
    /// reference state.
    /// </summary>
    /// <param name="package">The fluid package giving the pure component volumes.</param>
    /// <param name="volumeFlows">The standard volumetric flow of each component, in m³/s.</param>
    /// <param name="conditions">The reference state the flows are quoted at.</param>
    /// <returns>The molar rate of each component, in mol/s.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="conditions"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">
    /// A flow has the wrong number of entries, or the total flow is not positive.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">A flow is negative or not finite.</exception>
    /// <exception cref="ConvergenceException">A component has no pure molar volume at the reference state.</exception>
    /// <remarks>
    /// The component flows sum to the standard volumetric flow of the blend only under
    /// Amagat's volume additivity, which holds for ideal gases.
    /// </remarks>
    internal static double[] MolarFromStandardVolume(
        IFluidPackage package,
        ReadOnlySpan<double> volumeFlows,
        StandardConditions conditions)
    {
        // This is checked first, so a null reference state fails before any count check or flash
        // is attempted.
        ArgumentNullException.ThrowIfNull(conditions);

        if (volumeFlows.Length != package.Components.Count)
        {
            throw new ArgumentException(
                $"Expected {package.Components.Count} volumetric flows and got {volumeFlows.Length}.",
                nameof(volumeFlows));
        }

        var molar = new double[volumeFlows.Length];
        var total = 0.0;

        for (var i = 0; i < molar.Length; ++i)
        {
            var volume = volumeFlows[i];
            if (!double.IsFinite(volume) || volume < 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(volumeFlows),
                    volume,
                    $"Volumetric flow of {package.Components[i]} must be finite and non-negative.");
            }

            // One pure-component flash runs for every component, including those with zero flow. A
            // component with no usable molar volume therefore fails the whole call even when its
            // flow is zero.
            var molarVolume = PureMolarVolume(package, i, conditions);

            // The molar volume is always finite and positive here (see PureMolarVolume). For
            // example, 0.024 m³/s over 0.024 m³/mol gives 1 mol/s.
            molar[i] = volume / molarVolume;
            total += molar[i];
        }

        if (!(total > 0))
        {
            throw new ArgumentException(
                "Total standard volume flow must be positive.",
                nameof(volumeFlows));
        }

        return molar;
    }

    /// <summary>
    /// Resolves the molar volume of one pure component at the reference state.
    /// </summary>
    /// <param name="package">The fluid package.</param>
    /// <param name="index">The component index into the package basis.</param>
    /// <param name="conditions">The reference state.</param>
    /// <returns>The molar volume, in m³/mol.</returns>
    /// <exception cref="ConvergenceException">
    /// The pure component flash returns no phase, or a volume that is not finite and positive.
    /// </exception>
    private static double PureMolarVolume(
        IFluidPackage package,
        int index,
        StandardConditions conditions)
    {
        // Putting one at the index and zero elsewhere makes the flash see only that component. The
        // amount does not matter, because molar volume is per mole.
        var basis = new double[package.Components.Count];
        basis[index] = 1.0;

        var equilibrium = package.Flash(
            new FlashSpec.TP(conditions.Temperature, conditions.Pressure),
            basis);

        // When the pure component splits between phases, the volume of the phase with the larger
        // fraction is used, not a blend of the phases.
        var phase = DominantPhase(equilibrium);
        var molarVolume = phase.State.MolarVolume;

        // This rejects NaN, zero, negative and infinite volumes, so the division in
        // MolarFromStandardVolume always has a finite, positive divisor.
        if (!(molarVolume > 0) || !double.IsFinite(molarVolume))
        {
            throw new ConvergenceException(
                $"Pure {package.Components[index]} has no positive molar volume at the standard state.");
        }

        return molarVolume;
    }

    /// <summary>
    /// Selects the phase with the largest fraction, breaking ties in favour of vapor, then
    /// liquid, then the overall aggregate.
    /// </summary>
    /// <param name="equilibrium">The equilibrium whose phases to select from.</param>
    /// <returns>The phase with the largest fraction.</returns>
    /// <exception cref="ConvergenceException">There are no phases at all.</exception>
    private static EquilibriumPhase DominantPhase(PhaseEquilibrium equilibrium)
    {
        EquilibriumPhase? best = null;

        foreach (var phase in equilibrium.Phases)
        {
            // The first phase is always taken. After that, a phase replaces the current best only
            // with a strictly larger fraction, or with an exactly equal fraction and a lower rank.
            // Among equal fractions of equal rank, the earlier phase stays.
            if (best is not null && !(phase.Fraction > best.Fraction))
            {
                // The tie test uses exact equality, so fractions that differ in the last bit are
                // not treated as ties.
                if (!phase.Fraction.Equals(best.Fraction) || Rank(phase.Kind) >= Rank(best.Kind))
                {
                    continue;
                }
            }

            best = phase;
        }

        return best ?? throw new ConvergenceException("The pure-component flash returned no phase.");
    }

    /// <summary>
    /// A lower number wins ties. Any kind outside the three named here ranks last.
    /// </summary>
    private static int Rank(PhaseKind kind) => kind switch
    {
        PhaseKind.Vapor => 0,
        PhaseKind.Liquid => 1,
        PhaseKind.Aggregate => 2,
        _ => 3,
    };
}
