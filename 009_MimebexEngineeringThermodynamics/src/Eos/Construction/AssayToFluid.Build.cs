using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Characterization;
using Mimebex.Engineering.Thermodynamics.Eos.Builders;
using Mimebex.Engineering.Thermodynamics.Eos.Kij;
using Mimebex.Engineering.Thermodynamics.Mixing;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Engineering.Thermodynamics.Splitting;

namespace Mimebex.Engineering.Thermodynamics.Eos.Construction;

public static partial class AssayToFluid
{
    /// <summary>
    /// Builds a cubic-EoS fluid from an assay: defined constituents from the component database,
    /// each TBP cut characterized from its molar mass and gravity, and the plus fraction split into
    /// carbon-number pseudos (Whitson gamma by default). Each pseudo takes the Katz-Firoozabadi
    /// gravity at its molar mass, scaled so the pseudos blend back to the plus fraction's gravity,
    /// and is characterized from that. The cut and plus pseudos are then lumped into Whitson groups,
    /// at most <see cref="AssayToFluidOptions.LumpingGroups"/> (default 1 + 3.3·log10(N − 7)).
    /// </summary>
    /// <exception cref="ArgumentException">The fractions do not sum to 1, or a cut or the plus
    /// fraction cannot be characterized or split.</exception>
    public static AssayToFluidResult Build(Assay assay, AssayToFluidOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(assay);
        options ??= new AssayToFluidOptions();
        ValidateAssayFractions(assay);

        ICharacterization characterization = options.Characterization ?? new Twu();
        var warnings = new List<string>();
        var components = new List<Component>();
        var fractions = new List<double>();

        foreach (var defined in assay.Defined)
        {
            components.Add(ComponentDatabase.Get(defined.Name));
            fractions.Add(defined.MoleFraction);
        }

        // The cut and plus pseudos, before lumping, with their gravities, on the assay's basis.
        var pseudos = new List<Component>();
        var pseudoFractions = new List<double>();
        var gravities = new List<double>();

        foreach (var cut in assay.TbpCuts)
        {
            pseudos.Add(Characterize(characterization, cut.Name, cut.MolecularWeightGramsPerMol, cut.SpecificGravity, $"TBP cut '{cut.Name}'"));
            pseudoFractions.Add(cut.MoleFraction);
            gravities.Add(cut.SpecificGravity);
        }

        string splittingName = "None";
        var plus = assay.Plus;
        if (plus.MoleFraction > 0.0)
        {
            ValidationResult bound = EosBounds.PlusFractionMw.Check(plus.MolecularWeightGramsPerMol);
            if (bound.Severity == ValidationSeverity.Warning && bound.Message is not null)
                warnings.Add(bound.Message);

            Mixture split;
            try
            {
                ISplitting splitter = options.CreateSplitter?.Invoke(plus.MolecularWeightGramsPerMol)
                    ?? new WhitsonGammaSplitting(plus.MolecularWeightGramsPerMol);
                splittingName = splitter.Name;
                split = splitter.Split(options.MaxCarbon);
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException($"Plus fraction could not be split: {Reason(ex)}", nameof(assay), ex);
            }

            var scn = split.GetComponents();
            var z = split.GetMoleFractions();

            // Bins the split floored at its underflow level carry nothing and are dropped.
            var kept = Enumerable.Range(0, scn.Length).Where(i => z[i] >= EmptyGroupFraction).ToArray();
            if (kept.Length < scn.Length)
                warnings.Add($"{scn.Length - kept.Length} carbon-number bins of the plus fraction carried no fraction and were dropped.");
            double keptTotal = kept.Sum(i => z[i]);

            // Table gravities, scaled by one factor so that mass / Σ(mass/γ) equals the plus gravity.
            double mass = 0.0, volume = 0.0;
            var tableGravity = new double[scn.Length];
            foreach (int i in kept)
            {
                tableGravity[i] = KatzFiroozabadiTable.SpecificGravityAtMolarMass(scn[i].Mw * 1000.0);
                mass += z[i] * scn[i].Mw;
                volume += z[i] * scn[i].Mw / tableGravity[i];
            }
            double scale = plus.SpecificGravity / (mass / volume);

            foreach (int i in kept)
            {
                double sg = tableGravity[i] * scale;
                pseudos.Add(Characterize(characterization, scn[i].Name, scn[i].Mw * 1000.0, sg, $"plus-fraction pseudo {scn[i].Name}") with
                {
                    CarbonNumber = scn[i].CarbonNumber
                });
                pseudoFractions.Add(plus.MoleFraction * z[i] / keptTotal);
                gravities.Add(sg);
            }
        }

        // Whitson lumping of the cut and plus segment, capped at the number of pseudos.
        var segment = pseudos.ToArray();
        var segmentZ = pseudoFractions.ToArray();
        var segmentSg = gravities.ToArray();
        if (segment.Length > 1)
        {
            int lastCarbon = segment.Max(c => c.CarbonNumber ?? 0);
            int groups = options.LumpingGroups ?? WhitsonLumping.NumberOfGroups(Math.Max(lastCarbon, options.MaxCarbon));
            if (groups < segment.Length)
            {
                var ordered = Enumerable.Range(0, segment.Length).OrderBy(i => segment[i].Mw).ToArray();
                var byMw = ordered.Select(i => segment[i]).ToArray();
                var zByMw = ordered.Select(i => segmentZ[i]).ToArray();
                var sgByMw = ordered.Select(i => segmentSg[i]).ToArray();
                double[] boundaries = WhitsonLumping.MolecularWeightBoundaries(byMw[0].Mw, byMw[^1].Mw, groups);
                (segment, segmentZ) = WhitsonLumping.Lump(byMw, zByMw, boundaries);
                segmentSg = WhitsonLumping.GroupGravities(byMw, zByMw, sgByMw, boundaries);
                if (segment.Length < groups)
                    warnings.Add($"{groups - segment.Length} of {groups} lumping groups held no pseudo and were dropped.");
            }
        }

        for (int i = 0; i < segment.Length; i++)
        {
            segment[i] = ParaffinIdealGasCp.Apply(segment[i]);
            components.Add(segment[i]);
            fractions.Add(segmentZ[i]);
        }

        var componentArray = components.ToArray();
        var mixture = Mixture.FromMoles(componentArray, fractions.ToArray());

        CubicEquation equation = options.Equation ?? CubicEquation.PengRobinson;
        var builder = new CubicEoSBuilder()
            .WithEquation(equation)
            .WithAlpha(options.Alpha ?? DefaultAlpha(equation))
            .WithMixing(options.Mixing ?? new VanDerWaalsMixing())
            .WithComponents(componentArray);
        if (options.SeedKij)
        {
            string eosType = equation.Name.Contains("Soave", StringComparison.Ordinal) ? "SRK" : "PR";
            builder.WithKij(KijEstimation.GenerateMatrix(componentArray, eosType, options.KijTemperature));
        }

        return new AssayToFluidResult
        {
            Model = builder.Build(),
            Mixture = mixture,
            CharacterizationName = characterization.Name,
            SplittingName = splittingName,
            LumpedGroupCount = segment.Length,
            Warnings = warnings,
            SplitPseudos = segment,
            SplitPseudoFractions = segmentZ,
            SpecificGravities = segmentSg.Select(g => (double?)g).ToArray(),
        };
    }

    private static Component Characterize(ICharacterization characterization, string name, double molarMass, double sg, string what)
    {
        try
        {
            return characterization.Characterize(name, molarMass, sg);
        }
        catch (ArgumentException ex)
        {
            throw new ArgumentException($"{what} could not be characterized by {characterization.Name}: {Reason(ex)}", ex);
        }
    }
}
