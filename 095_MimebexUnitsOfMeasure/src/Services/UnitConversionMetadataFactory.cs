using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.UnitsOfMeasure.Models;
using Mimebex.UnitsOfMeasure.Models.Transformations;
using Mimebex.UnitsOfMeasure.Models.Units;

namespace Mimebex.UnitsOfMeasure.Services;

/// <summary>
/// Builds <see cref="UnitConversionMetadata"/> from the live, registered unit definitions.
/// </summary>
public static class UnitConversionMetadataFactory
{
    /// <summary>
    /// Creates metadata for all units registered in the current unit registry, grouped by category.
    /// </summary>
    /// <returns>Metadata dictionary keyed by category name.</returns>
    public static Dictionary<string, List<UnitConversionMetadata>> CreateAllMetadata()
    {
        // Every category gets an entry, even when its list ends up empty.
        var result = new Dictionary<string, List<UnitConversionMetadata>>();
        foreach (var (category, units) in UnitConverter.UnitRegistry.CategoryUnits)
        {
            var list = new List<UnitConversionMetadata>();
            foreach (var unit in units)
            {
                var metadata = CreateMetadata(unit);
                // Only a null unit returns null, so this skips null entries in a category list.
                if (metadata != null)
                {
                    list.Add(metadata);
                }
            }

            result[category] = list;
        }

        return result;
    }

    /// <summary>
    /// Creates metadata for a single <see cref="Unit"/>.
    /// </summary>
    /// <param name="unit">Unit instance.</param>
    /// <returns>Metadata instance, or null when <paramref name="unit"/> is null.</returns>
    public static UnitConversionMetadata? CreateMetadata(Unit? unit)
    {
        if (unit == null)
        {
            return null;
        }

        var transformation = unit.TransformationToCoherent;
        string baseAbbr;
        string quantityAbbr;
        // Identity defaults: a unit whose transformation is not linear is reported as its own base
        // with factor 1 and shift 0.
        double factor = 1d;
        double shift = 0d;

        if (transformation is LinearQuantityTransformation linear)
        {
            // A target that is an unregistered derived unit (its abbreviation is a GUID) is
            // described by the signature of its parts instead of its abbreviation.
            if (linear.TargetUnit is DerivedUnit derived && Guid.TryParse(linear.TargetUnit.Abbreviation, out _))
            {
                // Both strings come from the same parts and ordering, so the abbreviation and the
                // quantity signature list operands in step.
                baseAbbr = BuildDerivedUnitAbbreviation(derived);
                quantityAbbr = BuildDerivedUnitQuantity(derived);
            }
            else
            {
                baseAbbr = linear.TargetUnit.Abbreviation;
                // A base unit with a registered quantity gives its canonical name; otherwise an
                // abbreviation "x" becomes "Q(x)".
                quantityAbbr = QuantityToken(baseAbbr);
            }

            factor = linear.Factor;
            shift = linear.Offset;
        }
        else
        {
            baseAbbr = unit.Abbreviation;
            quantityAbbr = QuantityToken(baseAbbr);
        }

        return new UnitConversionMetadata
        {
            Abbreviation = unit.Abbreviation,
            Name = unit.Name,
            BaseAbbr = baseAbbr,
            QuantityAbbr = quantityAbbr,
            Factor = factor,
            Shift = shift,
            IsCoherent = unit.IsCoherent
        };
    }

    /// <summary>
    /// Creates metadata for a unit by its canonical abbreviation, for callers that hold a string
    /// rather than a resolved <see cref="Unit"/>.
    /// </summary>
    /// <param name="unitAbbreviation">Unit abbreviation.</param>
    /// <returns>Metadata instance, or null when the abbreviation is unknown.</returns>
    public static UnitConversionMetadata? CreateMetadata(string? unitAbbreviation) =>
        CreateMetadata(UnitConverter.GetUnit(unitAbbreviation));

    private static string BuildDerivedUnitAbbreviation(DerivedUnit derivedUnit)
        => BuildSignature(derivedUnit, p => p.Unit.Abbreviation);

    /// <summary>
    /// Base-quantity signature of a derived unit.
    /// </summary>
    private static string BuildDerivedUnitQuantity(DerivedUnit derivedUnit)
        => BuildSignature(derivedUnit, p => QuantityToken(p.Unit.Abbreviation));

    /// <summary>
    /// Resolves a base-unit abbreviation to the canonical name of its registered
    /// <see cref="BaseQuantity"/>, so derived names agree with <see cref="BaseQuantity.Abbreviation"/>.
    /// Falls back to a parenthesised abbreviation when no base quantity is registered.
    /// </summary>
    private static string QuantityToken(string abbreviation)
        => QuantityRegistry.ForBaseUnit(abbreviation)?.Abbreviation
           ?? (string.IsNullOrEmpty(abbreviation) ? abbreviation : "Q(" + abbreviation + ")");

    /// <summary>
    /// Parts m and s^-2 give "m/s2"; with only s^-1 the top falls back to "1", giving "1/s".
    /// </summary>
    private static string BuildSignature(DerivedUnit derivedUnit, Func<UnitPart, string> token)
    {
        // Operands follow the canonical hierarchy, then ordinal order; terms are joined with ".".
        var numerator = Format(derivedUnit.Parts.Where(p => p.Exponent > 0), CanonicalOperandOrder.Numerator, token);
        // Parts with exponent 0 match neither filter and are left out.
        var denominator = Format(derivedUnit.Parts.Where(p => p.Exponent < 0), CanonicalOperandOrder.Denominator, token);

        var top = numerator.Count > 0 ? string.Join(".", numerator) : "1";
        if (denominator.Count == 0)
        {
            return top;
        }

        var bottom = string.Join(".", denominator);
        // Two or more denominator terms are bracketed, e.g. "kg/(m.s2)", so the slash covers all
        // of them.
        return denominator.Count > 1 ? top + "/(" + bottom + ")" : top + "/" + bottom;
    }

    private static List<string> Format(
        IEnumerable<UnitPart> parts,
        IReadOnlyList<string> order,
        Func<UnitPart, string> token)
        => parts
            .OrderBy(p => CanonicalOperandOrder.RankOf(p.Unit.Abbreviation, order))
            .ThenBy(p => p.Unit.Abbreviation, System.StringComparer.Ordinal)
            .Select(p =>
            {
                // Denominator exponents are negative but the slash already carries the sign, so
                // s^-2 prints as "s2"; an exponent of 1 is omitted.
                var exponent = Math.Abs(p.Exponent);
                var symbol = token(p);
                return exponent == 1 ? symbol : $"{symbol}{exponent}";
            })
            .ToList();
}
