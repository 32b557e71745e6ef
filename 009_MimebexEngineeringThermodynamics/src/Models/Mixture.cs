using System.Linq;

namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// Represents a mixture of components with molar fractions.
/// </summary>
public sealed class Mixture
{
    private readonly Component[] _components;
    private readonly double[] _z;

    public int N { get; }
    public double MolecularWeight { get; }
    public double PseudoCriticalTemperature { get; }
    public double PseudoCriticalPressure { get; }
    public ReadOnlySpan<double> MoleFractions => _z;
    public ReadOnlySpan<Component> Components => _components;

    public (Component Component, double Fraction) this[int i] => (_components[i], _z[i]);

    /// <summary>Internal access to the mole fractions without copying.</summary>
    internal double[] MoleFractionsArray => _z;

    /// <summary>Internal access to the components without copying.</summary>
    internal Component[] ComponentsArray => _components;

    /// <summary>
    /// Does no validation or copying; the instance keeps the given arrays. The properties are
    /// mole-fraction-weighted sums. For example, z = [0.25, 0.75] with Tc 300 K and 400 K gives
    /// 0.25·300 + 0.75·400 = 375 K.
    /// </summary>
    private Mixture(Component[] components, double[] z)
    {
        _components = components;
        _z = z;
        N = components.Length;

        double mw = 0, tc = 0, pc = 0;
        for (int i = 0; i < N; i++)
        {
            mw += z[i] * components[i].Mw;
            tc += z[i] * components[i].Tc;
            pc += z[i] * components[i].Pc;
        }
        MolecularWeight = mw;
        PseudoCriticalTemperature = tc;
        PseudoCriticalPressure = pc;
    }

    public static Mixture FromFractions(Component[] components, double[] moleFractions)
    {
        Validate(components, moleFractions);
        // Fractions whose sum is within 1e-6 of one are stored as given, not rescaled.
        ValidateSum(moleFractions);
        // Copies both arrays so later changes by the caller cannot alter this mixture.
        return new Mixture(components.ToArray(), moleFractions.ToArray());
    }

    public static Mixture FromMoles(Component[] components, double[] moles)
    {
        Validate(components, moles);
        double total = 0;
        for (int i = 0; i < moles.Length; i++) 
            total += moles[i];
        
        // Only the total is checked here; the entries are not tested one by one.
        if (total <= 0) 
            throw new ArgumentException("Total moles must be positive.");
        
        // Example: moles [2, 6] give a total of 8 and fractions [0.25, 0.75].
        var normalized = new double[moles.Length];
        for (int i = 0; i < moles.Length; i++) 
            normalized[i] = moles[i] / total;
        
        return new Mixture(components.ToArray(), normalized);
    }

    public static Mixture FromNames(string[] names, double[] moleFractions)
        => FromFractions(ComponentDatabase.Get(names), moleFractions);

    /// <summary>
    /// Skips Validate, ValidateSum and the copy. The mixture shares both arrays, so the caller must
    /// pass matching lengths and must not change the arrays afterwards.
    /// </summary>
    internal static Mixture CreateUnchecked(Component[] components, double[] z) => new(components, z);

    /// <summary>Returns a copy of the mole fractions.</summary>
    /// <returns>One mole fraction for every component, in component order.</returns>
    public double[] GetMoleFractions() => _z.ToArray();

    /// <summary>Returns a copy of the components in this mixture.</summary>
    /// <returns>Every component in this mixture, in component order.</returns>
    public Component[] GetComponents() => _components.ToArray();

    /// <summary>
    /// Mole-weighted blend of two fluids. A mole fraction <paramref name="moleFractionOfOther"/>
    /// of the result comes from <paramref name="other"/>, the rest from <c>this</c>, component by
    /// component. A component present in both fluids is kept once and its moles are summed;
    /// a component present in only one fluid contributes moles in proportion to that
    /// fluid's fraction.
    /// </summary>
    public Mixture Blend(Mixture other, double moleFractionOfOther)
    {
        ArgumentNullException.ThrowIfNull(other);
        if (!double.IsFinite(moleFractionOfOther) || moleFractionOfOther < 0 || moleFractionOfOther > 1)
            throw new ArgumentOutOfRangeException(nameof(moleFractionOfOther), moleFractionOfOther,
                "Blend mole fraction of the other fluid must be in [0, 1].");

        // At 0 or 1 the absent side's components are still listed, with zero moles.
        double selfWeight = 1.0 - moleFractionOfOther;

        // Combine into an ordered, name-indexed accumulator, preserving component order
        // (this fluid's components first, then any of the other's not already present).
        var components = new List<Component>(N + other.N);
        var moles = new List<double>(N + other.N);
        // Component names are the merge key, compared ordinally and so case-sensitively.
        var index = new Dictionary<string, int>(N + other.N, StringComparer.Ordinal);

        Accumulate(this, selfWeight, components, moles, index);
        Accumulate(other, moleFractionOfOther, components, moles, index);

        // Both inputs sum to one, so the moles already total about one; FromMoles renormalises and
        // copies them. Example: this = {A: 1}, other = {A: 0.5, B: 0.5} and fraction 0.4 give A =
        // 0.6 + 0.2 = 0.8 and B = 0.2.
        return FromMoles(components.ToArray(), moles.ToArray());
    }

    private static void Validate(Component[] components, double[] values)
    {
        if (components.Length == 0) throw new ArgumentException("Must have at least one component.");
        if (components.Length != values.Length)
            throw new ArgumentException($"Component count ({components.Length}) must match values count ({values.Length}).");
    }

    private static void ValidateSum(double[] z)
    {
        double sum = 0;
        for (int i = 0; i < z.Length; i++) 
            sum += z[i];
        
        if (Math.Abs(sum - 1.0) > 1e-6)
            throw new ArgumentException($"Mole fractions must sum to 1.0, got {sum:G10}.");
    }

    /// <summary>
    /// Adds <paramref name="source"/>'s moles (scaled by <paramref name="weight"/>) into the
    /// blend accumulator, merging by component name. A name that appears with a different Tc
    /// is rejected with an <see cref="ArgumentException"/>.
    /// </summary>
    private static void Accumulate(Mixture source, double weight,
        List<Component> components, List<double> moles, Dictionary<string, int> index)
    {
        for (int i = 0; i < source.N; i++)
        {
            var component = source._components[i];
            double contribution = weight * source._z[i];

            if (index.TryGetValue(component.Name, out int existing))
            {
                // Exact comparison: any Tc difference, however small, counts as a different
                // species and stops the blend.
                if (components[existing].Tc != component.Tc)
                    throw new ArgumentException(
                        $"Cannot blend: component '{component.Name}' has Tc = {components[existing].Tc} K " +
                        $"in one fluid and Tc = {component.Tc} K in the other. " +
                        "Same name, different species — they are not merged.");
                moles[existing] += contribution;
            }
            else
            {
                index[component.Name] = components.Count;
                components.Add(component);
                moles.Add(contribution);
            }
        }
    }
}
