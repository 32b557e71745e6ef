/*
 * Pins the units library through its static UnitConverter and through parsers over the shared
 * registry. It covers scaled, shifted and derived conversions, errors for unknown or mismatched
 * units, lookup fallbacks, the derived parser's grammar, flattening and cancelling of parts,
 * equality, phrase and prefix synthesis under UnitResolutionConfig, and conversion metadata. One
 * test changes UnitResolutionConfig.Current, which GetUnit consults, and resets it in finally so
 * later tests see the defaults.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Exceptions;
using Mimebex.UnitsOfMeasure.Models.Parsers;
using Mimebex.UnitsOfMeasure.Models.Transformations;
using Mimebex.UnitsOfMeasure.Models.Units;
using Mimebex.UnitsOfMeasure.Services;

namespace Mimebex.Tests.UnitsOfMeasure;

public class UnitsOfMeasureTests
{
    /// <summary>
    /// One parser over the shared registry, reused by every test; ParseUnit throws FormatException
    /// on bad input where TryParseUnit returns null.
    /// </summary>
    private static readonly DerivedUnitParser Derived = new(UnitConverter.UnitRegistry);

    private static Unit Parse(string expression) => Derived.ParseUnit(expression);

    [Fact]
    public void ScaledUnits_ConvertBothWaysThroughTheCoherentUnit()
    {
        // 1 lbf = 0.45359237 kg * 9.80665 m/s2 = 4.4482216 N; 1 in2 = 0.0254^2 m2 = 6.4516e-4 m2.
        Assert.Equal(6894.757293, UnitConverter.ConvertFromTo(1, "psi", "Pa"), 6);
        // bar -> Pa -> psi: 1e5 / 6894.757293.
        Assert.Equal(14.503774, UnitConverter.ConvertFromTo(1, "bar", "psi"), 6);
        // cP -> P -> Pa.s: 0.01 * 0.1.
        Assert.Equal(0.001, UnitConverter.ConvertFromTo(1, "cP", "Pa.s"), 15);
    }

    [Fact]
    public void Temperatures_ApplyOffsets_ButIntervalsOnlyScale()
    {
        Assert.Equal(100, UnitConverter.ConvertFromTo(212, "degF", "degC"), 10);
        Assert.Equal(-40, UnitConverter.ConvertFromTo(-40, "degC", "degF"), 10);
        Assert.Equal(491.67, UnitConverter.ConvertFromTo(0, "degC", "degR"), 10);
        // A difference of 9 F is 5 K, with no 459.67 shift.
        Assert.Equal(5, UnitConverter.ConvertFromTo(9, "deltaF", "deltaK"), 12);
    }

    [Fact]
    public void DerivedCatalogueUnits_MultiplyTheirPartsFactors()
    {
        // 0.45359237 kg / 0.028316846592 m3.
        Assert.Equal(16.01846337, UnitConverter.ConvertFromTo(1, "lbm/ft3", "kg/m3"), 7);
        // 0.158987294928 m3 / 86400 s.
        Assert.Equal(1.8401307283e-6, UnitConverter.ConvertFromTo(1, "bbl/d", "m3/s"), 15);
        // 6894.757293 Pa / 0.3048 m.
        Assert.Equal(22620.59479, UnitConverter.ConvertFromTo(1, "psi/ft", "Pa/m"), 4);
        // Volume ratio: 0.028316846592 m3 / 0.158987294928 m3.
        Assert.Equal(0.178107607, UnitConverter.ConvertFromTo(1, "SCF/STB", "1"), 9);
        // CompositeUnit "lbm.lbmol^-1": 0.45359237 kg / 453.59237 mol = 1 g/mol.
        Assert.Equal(1, UnitConverter.ConvertFromTo(1, "lbm/lbmol", "g/mol"), 12);
    }

    [Fact]
    public void UnknownOrIncompatibleUnits_Throw()
    {
        // An unknown name throws InvalidUnitException and known units of different quantities
        // throw IncompatibleUnitsException. GetUnit returns null instead, and RegisteredUnitParser
        // throws FormatException when passed true.
        Assert.Throws<InvalidUnitException>(() => UnitConverter.ConvertFromTo(1, "furlongz", "m"));
        Assert.Throws<InvalidUnitException>(() => UnitConverter.ConvertFromTo(1, "m", ""));
        Assert.Throws<IncompatibleUnitsException>(() => UnitConverter.ConvertFromTo(1, "m", "s"));
        Assert.Throws<IncompatibleUnitsException>(() => UnitConverter.ConvertFromTo(1, "degC", "Pa"));
        Assert.Null(UnitConverter.GetUnit("furlongz"));
        Assert.Throws<FormatException>(() => new RegisteredUnitParser(UnitConverter.UnitRegistry).ParseUnit("furlongz", true));
    }

    [Fact]
    public void GetUnit_FallsBackToSynonymsAndTypographicSpellings()
    {
        // A synonym, superscript digits and the degree sign each resolve to the very same Unit
        // instance.
        Assert.Same(UnitConverter.GetUnit("psi"), UnitConverter.GetUnit("psia"));
        Assert.Same(UnitConverter.GetUnit("m2"), UnitConverter.GetUnit("m²"));
        Assert.Same(UnitConverter.GetUnit("degC"), UnitConverter.GetUnit("°C"));
    }

    [Fact]
    public void EveryCatalogueAndUiUnit_ResolvesToACoherentTransformation()
    {
        // Every registered unit needs a transformation to its coherent unit, and every UI list
        // entry must resolve. The abbreviation is the failure message, so it names the broken
        // entry.
        foreach (var (abbreviation, unit) in UnitConverter.UnitRegistry.RegisteredUnits)
            Assert.True(unit.TransformationToCoherent is not null, abbreviation);

        foreach (var abbreviation in UnitProvider.UiDictionary.Values.SelectMany(v => v))
            Assert.True(UnitConverter.GetUnit(abbreviation) is not null, abbreviation);
    }

    [Fact]
    public void DerivedParser_SlashTakesOnlyTheNextTerm_AndBracketsGroup()
    {
        var pascalSecond = UnitConverter.GetUnit("Pa.s")!;
        // Brackets group the denominator, so kg/(m.s) equals Pa.s.
        Assert.True(Parse("kg/(m.s)").Equals(pascalSecond));
        // Left to right: kg/m.s is (kg/m).s = kg.s/m, another quantity.
        Assert.Null(Parse("kg/m.s").GetTransformationTo(pascalSecond));
    }

    [Fact]
    public void DerivedParser_ReadsCaretAndTrailingDigitExponents()
    {
        // A trailing digit is an exponent, so ft4 to m^4 scales by 0.3048^4; squaring a bracketed
        // ratio squares its factor, 0.3048^2 = 0.09290304.
        var quartic = (LinearQuantityTransformation)Parse("ft4").GetTransformationTo(Parse("m^4"))!;
        Assert.Equal(Math.Pow(0.3048, 4), quartic.Factor, 15);

        var speedSquared = (LinearQuantityTransformation)Parse("(ft/s)^2").GetTransformationTo(Parse("m2/s2"))!;
        Assert.Equal(0.09290304, speedSquared.Factor, 15);
    }

    [Theory]
    [InlineData("kg/")]
    [InlineData("kg/(m")]
    [InlineData("m^0")]
    [InlineData("xyz/s")]
    public void DerivedParser_RejectsMalformedExpressions(string expression)
    {
        // A dangling slash, an unclosed bracket, a zero exponent and an unknown unit each give
        // null from TryParseUnit and FormatException from ParseUnit.
        Assert.Null(Derived.TryParseUnit(expression));
        Assert.Throws<FormatException>(() => Derived.ParseUnit(expression));
    }

    [Fact]
    public void DerivedUnit_FlattensAndCancelsParts()
    {
        // Equal parts cancel to the shared Dimensionless instance, and ft/in reduces to the pure
        // number 12.
        Assert.Same(BaseUnit.Dimensionless, Parse("m/m"));
        Assert.Equal(12, UnitConverter.ConvertFromTo(1, "ft", "in"), 12);
        Assert.Equal(12, Parse("ft/in").GetTransformationTo(BaseUnit.Dimensionless)!.Transform(1), 12);

        // N.m-2 flattens to kg.m-1.s-2, which is the pascal.
        var unit = DerivedUnit.GetUnitFromParts("x", "x",
            new UnitPart(UnitConverter.GetUnit("N")!, 1), new UnitPart(UnitConverter.GetUnit("m")!, -2));
        // N is broken into kg, m and s before m^-2 is merged, so the m exponent is 1 − 2 = −1.
        var parts = ((DerivedUnit)unit).Parts.ToDictionary(p => p.Unit.Abbreviation, p => p.Exponent);
        Assert.Equal(new Dictionary<string, int> { ["kg"] = 1, ["m"] = -1, ["s"] = -2 }, parts);
        Assert.True(unit.Equals(UnitConverter.GetUnit("Pa")));
    }

    [Fact]
    public void ShiftedPartInAProduct_CountsByItsFactorOnly()
    {
        // kJ/(kg.degC) to J/(kg.K): 1000, with no 273.15 offset.
        var t = (LinearQuantityTransformation)Parse("kJ/(kg.degC)").GetTransformationTo(Parse("J/(kg.K)"))!;
        Assert.Equal(1000, t.Factor, 12);
        Assert.Equal(0, t.Offset);
    }

    [Fact]
    public void EquivalentUnits_CompareEqual_OthersDoNot()
    {
        // Equals compares meaning, not names: stb equals bbl, while ft3, also a volume, does not.
        Assert.True(UnitConverter.GetUnit("stb")!.Equals(UnitConverter.GetUnit("bbl")));
        Assert.False(UnitConverter.GetUnit("stb")!.Equals(UnitConverter.GetUnit("ft3")));
    }

    [Fact]
    public void PhraseParser_ScalesARegisteredUnitByALeadingAmount()
    {
        var registry = UnitConverter.UnitRegistry;
        var parser = new PhraseUnitParser(registry, new UnitResolutionConfig { AllowPhraseSynthesis = true });
        // With AllowPhraseSynthesis a leading amount scales a registered unit, so 2.5 ft is worth
        // 0.762 m. An amount of 0 gives Dimensionless, and a comma decimal or two unit words give
        // null. With the default config the parser throws when its last argument is true.
        var unit = parser.ParseUnit("2.5 ft", "2.5 ft", "2.5 ft", false)!;
        Assert.Equal(0.762, unit.GetTransformationTo(UnitConverter.GetUnit("m")!)!.Transform(1), 12);
        Assert.Same(BaseUnit.Dimensionless, parser.ParseUnit("0 ft", "x", "x", false));
        Assert.Null(parser.ParseUnit("2,5 ft", "x", "x", false));
        Assert.Null(parser.ParseUnit("2 m s", "x", "x", false));

        var strict = new PhraseUnitParser(registry, new UnitResolutionConfig());
        Assert.Throws<FormatException>(() => strict.ParseUnit("2 m", "x", "x", true));
    }

    [Fact]
    public void ComposedParser_SynthesisesSiPrefixesOnlyWhenEnabled()
    {
        var registry = UnitConverter.UnitRegistry;
        var config = new UnitResolutionConfig { AllowPrefixSynthesis = true };
        // Prefixed names come only from synthesis over the inner registered parser: G is 1e9, so 2
        // GPa is 2e9 Pa, and da is 10.
        var parser = new ComposedUnitParser(registry, config) { UnitParsers = { new RegisteredUnitParser(registry) } };
        Assert.Equal(2e9, parser.ParseUnit("GPa").GetTransformationTo(UnitConverter.GetUnit("Pa")!)!.Transform(2), 3);
        Assert.Equal(10, parser.ParseUnit("daN").GetTransformationTo(UnitConverter.GetUnit("N")!)!.Transform(1), 12);

        // The flag is read at parse time from the same config object, so clearing it makes GPa
        // fail at once.
        config.AllowPrefixSynthesis = false;
        Assert.Null(parser.TryParseUnit("GPa"));
        Assert.Throws<FormatException>(() => parser.ParseUnit("GPa"));
    }

    [Fact]
    public void CurrentConfigChange_ClearsTheResolutionCache()
    {
        try
        {
            // If Reset left earlier resolutions cached, '3 ft' resolved with synthesis on would
            // still come back.
            UnitResolutionConfig.Current.AllowPhraseSynthesis = true;
            Assert.NotNull(UnitConverter.GetUnit("3 ft"));
            UnitResolutionConfig.Current.Reset();
            Assert.Null(UnitConverter.GetUnit("3 ft"));
        }
        finally
        {
            UnitResolutionConfig.Current.Reset();
        }
    }

    [Fact]
    public void CompositeUnit_WithUnresolvableExpression_HasNoTarget()
    {
        // kg/zz can't be resolved, so the unit has no target and no coherent transformation, and
        // IsSame returns false even against itself.
        var bad = new CompositeUnit("bad", "bad", "kg/zz");
        Assert.Null(bad.Target);
        Assert.False(bad.IsCoherent);
        Assert.Null(bad.TransformationToCoherent);
        Assert.False(bad.IsSame(bad));
    }

    [Fact]
    public void Metadata_DescribesTheCoherentBaseBySignature()
    {
        var density = UnitConversionMetadataFactory.CreateMetadata("lbm/ft3")!;
        // BaseAbbr and QuantityAbbr are spelt from the coherent unit's exponents, with M, L and T
        // for mass, length and time; Factor is the multiplier into that base.
        Assert.Equal("kg/m3", density.BaseAbbr);
        Assert.Equal("M/L3", density.QuantityAbbr);
        Assert.Equal(16.01846337, density.Factor, 7);

        // psi/ft = kg.m-2.s-2: two denominator terms are bracketed.
        var gradient = UnitConversionMetadataFactory.CreateMetadata("psi/ft")!;
        Assert.Equal("kg/(m2.s2)", gradient.BaseAbbr);
        Assert.Equal("M/(L2.T2)", gradient.QuantityAbbr);

        // degF -> K: 5/9 and (459.67 * 5/9).
        var fahrenheit = UnitConversionMetadataFactory.CreateMetadata("degF")!;
        Assert.Equal("K", fahrenheit.BaseAbbr);
        Assert.Equal(5.0 / 9.0, fahrenheit.Factor, 12);
        Assert.Equal(255.372222, fahrenheit.Shift, 6);

        // An unknown unit gives null metadata rather than an exception.
        Assert.Null(UnitConversionMetadataFactory.CreateMetadata("furlongz"));
    }
}
