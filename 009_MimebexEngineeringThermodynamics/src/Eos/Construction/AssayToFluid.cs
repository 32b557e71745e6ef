using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos.Alpha;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos.Construction;

/// <summary>
/// Options for the assay builder. A null splitter keeps the Whitson gamma default
/// (M1 = 84); a null alpha takes the equation's default (Graboski-Daubert for Soave
/// equations, Peng-Robinson otherwise). SeedKij estimates the interaction parameters
/// at <see cref="KijTemperature"/>.
/// </summary>
public sealed class AssayToFluidOptions
{
    public ICharacterization? Characterization { get; init; }

    public Func<double, ISplitting>? CreateSplitter { get; init; }

    public int MaxCarbon { get; init; } = 20;

    /// <summary>Lumping ceiling for the Plus/TBP segment (carbon-number groups); null ⇒ the builder's default.</summary>
    public int? LumpingGroups { get; init; }

    /// <summary>Equation whose lineage supplies the default alpha when Alpha is null.</summary>
    public CubicEquation? Equation { get; init; }

    /// <summary>Alpha for a newly constructed model; null ⇒ GraboskiDaubert for Soave equations, PengRobinson otherwise.</summary>
    public IAlphaFunction? Alpha { get; init; }

    /// <summary>Mixing rule for a newly constructed model; null ⇒ the default mixing rule.</summary>
    public IMixingRule? Mixing { get; init; }

    public bool SeedKij { get; init; } = true;

    /// <summary>Temperature used to seed temperature-dependent kij correlations (Nikos N2/CH4/CO2 trends).
    /// Default 298.15 K (25 °C).</summary>
    public double KijTemperature { get; init; } = 298.15;
}

public sealed class AssayToFluidResult
{
    public required CubicEoS Model { get; init; }

    public required Mixture Mixture { get; init; }

    public required string CharacterizationName { get; init; }

    public required string SplittingName { get; init; }

    public required int LumpedGroupCount { get; init; }

    public required IReadOnlyList<string> Warnings { get; init; }

    /// <summary>Components after splitting, and their mole fractions.</summary>
    public required IReadOnlyList<Component> SplitPseudos { get; init; }

    /// <summary>
    /// Index-aligned with SplitPseudos.
    /// </summary>
    public required IReadOnlyList<double> SplitPseudoFractions { get; init; }

    /// <summary>Specific gravity per SplitPseudos entry (null = none).</summary>
    public IReadOnlyList<double?> SpecificGravities { get; init; } = [];
}

/// <summary>
/// Converts a laboratory assay into a cubic-EoS model.
/// </summary>
public static partial class AssayToFluid
{
    private const double EmptyGroupFraction = 1e-12;

    private static string Reason(ArgumentException ex)
    {
        var message = ex.Message;
        // Only the first line of a multi-line message is kept.
        var lineBreak = message.IndexOfAny(['\r', '\n']);
        if (lineBreak >= 0)
        {
            message = message[..lineBreak];
        }

        var paramName = ex.ParamName;
        if (paramName is not null)
        {
            // ArgumentException appends this suffix when ParamName is set. "Too small. (Parameter
            // 'x')" becomes "Too small.".
            var suffix = $" (Parameter '{paramName}')";
            if (message.EndsWith(suffix, StringComparison.Ordinal))
            {
                message = message[..^suffix.Length];
            }
        }

        return message.TrimEnd();
    }

    private static void ValidateAssayFractions(Assay assay)
    {
        var total = 0.0;
        foreach (var component in assay.Defined)
        {
            total += component.MoleFraction;
        }

        foreach (var cut in assay.TbpCuts)
        {
            total += cut.MoleFraction;
        }

        total += assay.Plus.MoleFraction;
        // The tolerance is absolute. 0.3 defined + 0.2 cuts + 0.5 plus passes, while a total of
        // 0.99999 fails. With no defined components or cuts, the plus fraction alone must be 1.
        if (Math.Abs(total - 1.0) > 1e-6)
        {
            throw new ArgumentException($"Assay mole fractions must sum to 1 (within 1e-6). Got {total}.");
        }
    }

    private static IAlphaFunction DefaultAlpha(CubicEquation equation)
    {
        // Ordinal, case-sensitive substring match: any name containing "Soave" gets
        // Graboski-Daubert, and all others get Peng-Robinson.
        return equation.Name.Contains("Soave", StringComparison.Ordinal)
            ? new GraboskiDaubertAlpha()
            : new PengRobinsonAlpha();
    }
}
