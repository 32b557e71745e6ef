/*
 * Declares attributes that record unit strings on parameters, properties, fields, return values
 * and the assembly. None of them checks or interprets its strings, so their format is whatever the
 * reading code expects. Unit and DynamicUnit each hold one string per target. UnitDefinition and
 * UnitDescription may repeat on an assembly. AnyUnit and UnitString carry no required data.
 */
using System;

namespace Mimebex.UnitsOfMeasure.Extensions;

[AttributeUsage(AttributeTargets.Parameter, Inherited = false, AllowMultiple = false)]
public sealed class AnyUnitAttribute : Attribute
{
    public AnyUnitAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
public sealed class DynamicUnitAttribute : Attribute
{
    public string Unit { get; private set; }

    public DynamicUnitAttribute(string unit)
    {
        Unit = unit;
    }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
public sealed class UnitAttribute : Attribute
{
    public string Unit { get; private set; }

    public UnitAttribute(string unit)
    {
        Unit = unit;
    }
}

/// <summary>
/// AllowMultiple lets one assembly declare any number of unit definitions, one attribute each.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
public sealed class UnitDefinitionAttribute : Attribute
{
    public string UnitAbbr { get; private set; }
    public string UnitName { get; private set; }
    public string? Definition { get; private set; }

    public UnitDefinitionAttribute(string unitAbbr, string unitName)
    {
        UnitAbbr = unitAbbr;
        UnitName = unitName;
        // The two-argument form leaves Definition null, so a reader can tell the two forms apart
        // by a null Definition.
        Definition = null;
    }

    public UnitDefinitionAttribute(string unitAbbr, string unitName, string definition)
    {
        UnitAbbr = unitAbbr;
        UnitName = unitName;
        Definition = definition;
    }
}

[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
public sealed class UnitDescriptionAttribute : Attribute
{
    public string? Overloading { get; set; }

    public string Member { get; private set; }
    public string? ResultUnit { get; set; }
    public string? ParameterUnits { get; set; }

    public UnitDescriptionAttribute(string member)
    {
        // Only Member is required and null is refused; Overloading, ResultUnit and ParameterUnits
        // are named properties that stay null unless set.
        if (member == null)
            throw new ArgumentNullException(nameof(member));
        
        Member = member;
    }
}

[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
public sealed class UnitStringAttribute: Attribute
{
    public string? UnderlayingUnitConstraint { get; set; }

    public UnitStringAttribute()
    {
    }
}
