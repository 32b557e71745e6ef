using System.Globalization;
using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Units;
using Mimebex.UnitsOfMeasure.Services;

namespace Mimebex.UnitsOfMeasure.Models.Parsers;

/// <summary>
/// Asks each parser in <see cref="UnitParsers"/> in turn and returns the first unit found. When
/// none finds one, the synthesis rules that <see cref="Config"/> enables are tried: an SI prefix
/// on a registered unit ("GPa"), then a "&lt;number&gt; &lt;unit&gt;" phrase ("2 m").
/// </summary>
public class ComposedUnitParser : IUnitParser
{
    /// <summary>
    /// SI prefixes, two-letter "da" first so it wins over "d".
    /// </summary>
    private static readonly (string Prefix, double Factor)[] SiPrefixes =
    {
        ("da", 1e1), ("E", 1e18), ("P", 1e15), ("T", 1e12), ("G", 1e9), ("M", 1e6), ("k", 1e3),
        ("h", 1e2), ("d", 1e-1), ("c", 1e-2), ("m", 1e-3), ("u", 1e-6), ("µ", 1e-6), ("n", 1e-9),
        ("p", 1e-12), ("f", 1e-15),
    };

    /// <summary>
    /// Without an explicit config, the settings come from UnitResolutionConfig.Current.
    /// </summary>
    public ComposedUnitParser(IUnitRegistry unitRegistry)
        : this(unitRegistry, null)
    {
    }

    public ComposedUnitParser(IUnitRegistry unitRegistry, UnitResolutionConfig? config)
    {
        UnitRegistry = unitRegistry ?? throw new ArgumentNullException(nameof(unitRegistry));
        Config = config ?? UnitResolutionConfig.Current;
    }

    public IUnitRegistry UnitRegistry { get; }

    public UnitResolutionConfig Config { get; }

    /// <summary>
    /// The parsers asked, in order.
    /// </summary>
    public IList<IUnitParser> UnitParsers { get; } = new List<IUnitParser>();

    public Unit? ParseUnit(string unitStr, string? resultUnitAbbreviation, string? resultUnitName, bool throwFormatException = false)
    {
        if (unitStr == null)
            throw new ArgumentNullException(nameof(unitStr));

        foreach (var parser in UnitParsers)
        {
            var unit = parser.ParseUnit(unitStr, resultUnitAbbreviation, resultUnitName, false);
            if (unit != null)
                return unit;
        }

        if (Config.AllowPrefixSynthesis)
        {
            var prefixed = ParsePrefixed(unitStr, resultUnitAbbreviation ?? unitStr, resultUnitName ?? unitStr);
            if (prefixed != null)
                return prefixed;
        }

        if (Config.AllowPhraseSynthesis)
        {
            var phrase = new PhraseUnitParser(UnitRegistry, Config)
                .ParseUnit(unitStr, resultUnitAbbreviation ?? unitStr, resultUnitName ?? unitStr, false);
            if (phrase != null)
                return phrase;
        }

        return UnitParserExtension.ReturnNullOrThrowFormatException(
            "Unknown unit \"" + unitStr + "\".", throwFormatException);
    }

    /// <summary>
    /// "GPa" gives Pa scaled by 1e9 when "GPa" itself is not registered but "Pa" is.
    /// </summary>
    private Unit? ParsePrefixed(string unitStr, string abbreviation, string name)
    {
        foreach (var (prefix, factor) in SiPrefixes)
        {
            if (unitStr.Length <= prefix.Length || !unitStr.StartsWith(prefix, StringComparison.Ordinal))
                continue;

            if (UnitRegistry.RegisteredUnits.TryGetValue(unitStr.Substring(prefix.Length), out var inner))
                return new ScaledShiftedUnit(abbreviation, name, inner, factor, 0d);
        }

        return null;
    }
}
