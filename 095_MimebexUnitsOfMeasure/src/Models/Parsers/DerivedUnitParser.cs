using System.Globalization;
using Mimebex.UnitsOfMeasure.Models.Interfaces;
using Mimebex.UnitsOfMeasure.Models.Units;
using Mimebex.UnitsOfMeasure.Services;

namespace Mimebex.UnitsOfMeasure.Models.Parsers;

/// <summary>
/// Parses a product/quotient of registered units, such as "kg/m3", "Pa.s", "J/(mol.deltaK)" or
/// "m^2". '.' and '*' multiply and '/' divides the next term only, left to right, so "a/b.c" is
/// (a/b).c and "a/(b.c)" needs the brackets. A token's exponent follows it as "^n" or as trailing
/// digits ("s2"), the latter only when the token as a whole is not registered ("E3m3").
/// </summary>
public class DerivedUnitParser : IUnitParser
{
    private readonly IUnitRegistry _unitRegistry;

    public DerivedUnitParser(IUnitRegistry unitRegistry)
    {
        _unitRegistry = unitRegistry ?? throw new ArgumentNullException(nameof(unitRegistry));
    }

    public Unit? ParseUnit(string unitStr, string? resultUnitAbbreviation, string? resultUnitName, bool throwFormatException = false)
    {
        if (unitStr == null)
            throw new ArgumentNullException(nameof(unitStr));

        var position = 0;
        var parts = new List<UnitPart>();
        if (!TryParseExpression(unitStr, ref position, 1, parts) || position != unitStr.Length || parts.Count == 0)
        {
            return UnitParserExtension.ReturnNullOrThrowFormatException(
                "\"" + unitStr + "\" is not a valid unit expression.", throwFormatException);
        }

        return DerivedUnit.GetUnitFromParts(resultUnitAbbreviation ?? unitStr, resultUnitName ?? unitStr, parts.ToArray());
    }

    /// <summary>
    /// expression := term (('.' | '*' | '/') term)*; each part is added with its sign times
    /// <paramref name="sign"/>.
    /// </summary>
    private bool TryParseExpression(string text, ref int position, int sign, List<UnitPart> parts)
    {
        if (!TryParseTerm(text, ref position, sign, parts))
            return false;

        while (position < text.Length && text[position] is '.' or '*' or '/')
        {
            var termSign = text[position] == '/' ? -sign : sign;
            position++;
            if (!TryParseTerm(text, ref position, termSign, parts))
                return false;
        }

        return true;
    }

    /// <summary>
    /// term := '(' expression ')' ('^' int)? | token.
    /// </summary>
    private bool TryParseTerm(string text, ref int position, int sign, List<UnitPart> parts)
    {
        if (position < text.Length && text[position] == '(')
        {
            position++;
            var inner = new List<UnitPart>();
            if (!TryParseExpression(text, ref position, 1, inner) || position >= text.Length || text[position] != ')')
                return false;
            position++;

            var exponent = 1;
            if (position < text.Length && text[position] == '^' && !TryReadExponent(text, ref position, out exponent))
                return false;

            foreach (var part in inner)
                parts.Add(new UnitPart(part.Unit, part.Exponent * exponent * sign));
            return true;
        }

        var start = position;
        while (position < text.Length && text[position] is not ('.' or '*' or '/' or '(' or ')' or '^'))
            position++;

        var token = text.Substring(start, position - start).Trim();
        if (token.Length == 0)
            return false;

        var tokenExponent = 1;
        if (position < text.Length && text[position] == '^' && !TryReadExponent(text, ref position, out tokenExponent))
            return false;

        var unit = ResolveToken(token, ref tokenExponent);
        if (unit == null)
            return false;

        parts.Add(new UnitPart(unit, tokenExponent * sign));
        return true;
    }

    /// <summary>
    /// Reads "^n" (n a non-zero integer, optionally signed) at <paramref name="position"/>.
    /// </summary>
    private static bool TryReadExponent(string text, ref int position, out int exponent)
    {
        var start = ++position;
        if (position < text.Length && text[position] == '-')
            position++;
        while (position < text.Length && char.IsDigit(text[position]))
            position++;

        return int.TryParse(text.AsSpan(start, position - start), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out exponent)
               && exponent != 0;
    }

    /// <summary>
    /// The registered token itself, else trailing digits read as an exponent of the registered rest.
    /// </summary>
    private Unit? ResolveToken(string token, ref int exponent)
    {
        if (_unitRegistry.RegisteredUnits.TryGetValue(token, out var unit))
            return unit;

        var digitsStart = token.Length;
        while (digitsStart > 0 && char.IsDigit(token[digitsStart - 1]))
            digitsStart--;
        if (digitsStart == 0 || digitsStart == token.Length)
            return null;

        var power = int.Parse(token.AsSpan(digitsStart), CultureInfo.InvariantCulture);
        if (power == 0 || !_unitRegistry.RegisteredUnits.TryGetValue(token.Substring(0, digitsStart), out unit))
            return null;

        exponent *= power;
        return unit;
    }
}
