/*
 * Keeps a product of units with integer exponents, keyed by unit. Repeated units merge by adding
 * exponents, and any part whose sum reaches zero is dropped. Derived units are flattened into
 * their parts, dimensionless parts are ignored, and removal adds the negated exponent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mimebex.UnitsOfMeasure.Models.Units;

internal sealed class UnitPartCollection : ICollection<UnitPart>
{
    private readonly Dictionary<Unit, UnitPart> _parts = new();

    public UnitPartCollection(IEnumerable<UnitPart> parts)
    {
        foreach (var part in parts)
            this.Add(part);
    }

    public UnitPartCollection()
    {
    }

    public void Add(Unit unit, int exponent)
    {
        if (unit is DerivedUnit derivedUnit)
        {
            foreach (var part in derivedUnit.Parts)
            {
                // Exponents multiply when flattening: adding m/s with exponent 2 adds m^2 and
                // s^-2.
                Add(new UnitPart(part.Unit, part.Exponent * exponent));
            }
        }
        else
        {
            Add(new UnitPart(unit, exponent));
        }
    }

    public void Add(UnitPart item)
    {
        if (item == null)
            throw new ArgumentNullException(nameof(item));
        if (item.Unit.Equals(BaseUnit.Dimensionless)) return;

        if (!_parts.TryGetValue(item.Unit, out var existing))
        {
            _parts.Add(item.Unit, item);
        }
        else
        {
            // The old part is removed and a new one added with the summed exponent; m^2 plus m^-2
            // sums to 0 and leaves no entry.
            _parts.Remove(existing.Unit);
            var result = existing.Exponent + item.Exponent;
            if (result != 0)
                _parts.Add(existing.Unit, new UnitPart(existing.Unit, result));
        }
    }

    public void Clear()
    {
        _parts.Clear();
    }

    public bool Contains(UnitPart item)
    {
        // Matches on unit only, so a part with any exponent counts as contained.
        return _parts.ContainsKey(item.Unit);
    }

    public void CopyTo(UnitPart[] array, int arrayIndex)
    {
        _parts.Values.CopyTo(array, arrayIndex);
    }

    public int Count => _parts.Count;

    public bool IsReadOnly => false;

    public bool Remove(Unit unit, int exponent)
    {
        Add(unit, -exponent);
        // Returns true even when the unit was absent, in which case a part with the negated
        // exponent is added.
        return true;
    }

    public bool Remove(UnitPart item)
    {
        Add(new UnitPart(item.Unit, -item.Exponent));
        return true;
    }

    public IEnumerator<UnitPart> GetEnumerator()
    {
        return _parts.Values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
