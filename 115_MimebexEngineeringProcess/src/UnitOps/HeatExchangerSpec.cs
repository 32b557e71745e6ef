using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The specification a <see cref="HeatExchanger"/> needs to talk about a heat exchange: what the two streams exchange,
/// and how hard each one is squeezed on the way through.
/// </summary>
/// <remarks>
/// <para>
/// <b>What the two streams exchange.</b> One of the four specification cases the exchanger solves by is carried here,
/// each with the positivity its own nature demands:
/// </para>
/// <list type="bullet">
///   <item>
///     <description>
///     <see cref="AtHotOutletTemperature(Quantity)"/> -- the hot stream is cooled to a target temperature;
///     </description>
///   </item>
///   <item>
///     <description>
///     <see cref="AtColdOutletTemperature(Quantity)"/> -- the cold stream is warmed to a target temperature;
///     </description>
///   </item>
///   <item>
///     <description>
///     <see cref="AtDuty(Quantity)"/> -- a heat duty is specified outright, in the direction the ports are wired;
///     </description>
///   </item>
///   <item>
///     <description>
///     <see cref="AtUa(Quantity)"/> -- the exchange's <c>U_exch</c> and <c>A_exch</c> are specified.
///     </description>
///   </item>
/// </list>
/// <para>
///  The targets are distinct specification cases rather than nullable properties, so every specification is validated at construction time.
///  A temperature target on the hot or cold side specifies the outlet temperature of that stream.
/// </para>
/// <para>
/// A zone count below one has no segment to divide the exchange over, so <see cref="AtUa(Quantity, Quantity, Quantity, int)"/>
/// raises <see cref="ArgumentOutOfRangeException"/> rather than returning a spec that could never be solved.
/// </para>
/// <para>
/// <b>How hard each one is squeezed</b>, given as pressure drops of each stream through the exchanger, zero or positive.
/// The shorthand overloads take no pressure drops.
/// </para>
/// </remarks>
public abstract record HeatExchangerSpec
{
    /// <summary>
    /// The zone resolution a <see cref="AtUa(Quantity)"/> specification is solved at when the caller does not
    /// say otherwise.
    /// </summary>
    /// <remarks>
    /// Callers may pick any zone count of at least one.
    /// </remarks>
    public const int DefaultZoneResolution = 10;


    /// <summary>
    /// Private, so the nested cases are built through it; the factories run the checks on every
    /// argument before any case reaches it.
    /// </summary>
    HeatExchangerSpec(double hotPressureDrop, double coldPressureDrop)
        => (HotPressureDrop, ColdPressureDrop) = (hotPressureDrop, coldPressureDrop);
   
    /// <summary>
    /// The pressure drop the hot stream suffers through the exchanger.
    /// </summary>
    public double HotPressureDrop { get; }

    /// <summary>
    /// The pressure drop the cold stream suffers through the exchanger.
    /// </summary>
    public double ColdPressureDrop { get; }

    /// <summary>
    /// The hot stream is cooled so that it leaves at the specified temperature, no pressure changes.
    /// </summary>
    /// <param name="temperature"> The target outlet temperature of the hot stream. </param>
    /// <returns> A specification for cooling the hot stream. </returns>
    public static HeatExchangerSpec AtHotOutletTemperature(Quantity temperature)
        => AtHotOutletTemperature(temperature, Quantity.Pascal(0), Quantity.Pascal(0));  
    
    /// <summary>
    /// The hot stream is cooled so that it leaves at the specified temperature.
    /// </summary>
    /// <param name="temperature"> The target outlet temperature of the hot stream. </param>
    /// <param name="hotPressureDrop">
    /// The pressure drop of the <b>hot</b> stream through the exchanger: the difference between the hot stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <param name="coldPressureDrop">
    /// The pressure drop of the <b>cold</b> stream through the exchanger: the difference between the cold stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <returns> A specification for cooling the hot stream. </returns>
    public static HeatExchangerSpec AtHotOutletTemperature(Quantity temperature, Quantity hotPressureDrop, Quantity coldPressureDrop)
    {
        // Arguments evaluate left to right, so a bad temperature is reported before a bad pressure
        // drop. The checks also reduce each Quantity to the plain double the case stores.
        return new HotOutletTemperature(SpecRules.PositiveTemperature(temperature, "temperature"),
                                        SpecRules.NonNegativeDrop(hotPressureDrop, "hotPressureDrop"),
                                        SpecRules.NonNegativeDrop(coldPressureDrop, "coldPressureDrop"));
    }
 
    /// <summary>
    /// The cold stream is heated so that it leaves at the specified temperature, no pressure changes.
    /// </summary>
    /// <param name="temperature"> The target outlet temperature of the cold stream. </param>
    /// <returns> A specification for heating the cold stream. </returns>
    public static HeatExchangerSpec AtColdOutletTemperature(Quantity temperature)
        => AtColdOutletTemperature(temperature, Quantity.Pascal(0), Quantity.Pascal(0));
     
    /// <summary>
    /// The cold stream is heated so that it leaves at the specified temperature.
    /// </summary>
    /// <param name="temperature"> The target outlet temperature of the cold stream. </param>
    /// <param name="hotPressureDrop">
    /// The pressure drop of the <b>hot</b> stream through the exchanger: the difference between the hot stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <param name="coldPressureDrop">
    /// The pressure drop of the <b>cold</b> stream through the exchanger: the difference between the cold stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <returns> A specification for heating the cold stream. </returns>
    public static HeatExchangerSpec AtColdOutletTemperature(Quantity temperature, Quantity hotPressureDrop, Quantity coldPressureDrop)
    {
        // Same order as the hot case: the temperature is reported before either drop.
        return new ColdOutletTemperature(SpecRules.PositiveTemperature(temperature, "temperature"),
                                         SpecRules.NonNegativeDrop(hotPressureDrop, "hotPressureDrop"),
                                         SpecRules.NonNegativeDrop(coldPressureDrop, "coldPressureDrop"));
    }

    /// <summary>
    /// A heat duty specified directly, in the direction the ports are wired.
    /// </summary>
    /// <param name="duty"> The heat transferred, zero or positive; heat flows from port 'hot' to port 'cold'. </param>
    /// <returns> The specification. </returns>
    public static HeatExchangerSpec AtDuty(Quantity duty)
        => AtDuty(duty, Quantity.Pascal(0), Quantity.Pascal(0));

    /// <summary>
    /// A heat duty specified directly, in the direction the ports are wired: heat is removed from the stream on
    /// port 'hot' and added to the stream on port 'cold'.
    /// </summary>
    /// <param name="duty"> The heat transferred, zero or positive; heat flows from port 'hot' to port 'cold'. </param>
    /// <param name="hotPressureDrop">
    /// The pressure drop of the <b>hot</b> stream through the exchanger: the difference between the hot stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <param name="coldPressureDrop">
    /// The pressure drop of the <b>cold</b> stream through the exchanger: the difference between the cold stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <returns> The specification. </returns>
    public static HeatExchangerSpec AtDuty(Quantity duty, Quantity hotPressureDrop, Quantity coldPressureDrop)
    {
        // Converted to watts first, so the sign test and the stored Power are in one unit.
        double power = Si.Watt(duty);
        // Zero passes as a valid duty. The sign is the direction, so a negative value is refused
        // rather than the ports being swapped.
        if (power < 0) throw new ArgumentOutOfRangeException(nameof(duty), power, $"{nameof(duty)} must be zero or positive, [W]. " +
            "Heat flows from port 'hot' to port 'cold'.");

        // The duty is checked before either drop, so a negative duty is reported first.
        return new Duty(power, SpecRules.NonNegativeDrop(hotPressureDrop, "hotPressureDrop"),
                        SpecRules.NonNegativeDrop(coldPressureDrop, "coldPressureDrop"));
    }

    /// <summary>
    /// The exchange's conductance <c>U*A</c> specified at the default zone resolution (<see cref="DefaultZoneResolution"/>).
    /// </summary>
    /// <param name="conductance"> The conductance, zero or positive; <c>U*A</c>, the variable typically given by a datasheet. </param>
    /// <returns> The specification, solved segmented at <see cref="DefaultZoneResolution"/> zones. </returns>
    public static HeatExchangerSpec AtUa(Quantity conductance)
        => AtUa(conductance, Quantity.Pascal(0), Quantity.Pascal(0), DefaultZoneResolution);

    /// <summary>
    /// The exchange's conductance specified at a caller-chosen zone resolution.
    /// </summary>
    /// <param name="conductance"> The conductance, zero or positive; <c>U*A</c>, the variable typically given by a datasheet. </param>
    /// <param name="zones"> The number of segments the exchange is solved in. At least one. </param>
    /// <returns> The specification, solved segmented at the given number of zones. </returns>
    public static HeatExchangerSpec AtUa(Quantity conductance, int zones)
        => AtUa(conductance, Quantity.Pascal(0), Quantity.Pascal(0), zones);
    
    /// <summary>
    /// Exchange heat with the pressure drops given, and the conductance (<c>U_exch</c> and
    /// <c>A_exch</c>) of the exchange specified.
    /// </summary>
    /// <param name="conductance"> The conductance, zero or positive; <c>U*A</c>, the variable typically given by a datasheet.  </param>
    /// <param name="hotPressureDrop">
    /// The pressure drop of the <b>hot</b> stream through the exchanger: the difference between the hot stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <param name="coldPressureDrop">
    /// The pressure drop of the <b>cold</b> stream through the exchanger: the difference between the cold stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <returns> The specification, solved segmented at <see cref="DefaultZoneResolution"/> zones. </returns>
    public static HeatExchangerSpec AtUa(Quantity conductance, Quantity hotPressureDrop, Quantity coldPressureDrop)
    => AtUa(conductance, hotPressureDrop, coldPressureDrop, DefaultZoneResolution);
   
    /// <summary>
    /// Exchange heat with the pressure drops given, and the
    /// conductance (<c>U_exch</c> and <c>A_exch</c>) of the exchange specified, at the given zone
    /// resolution.
    /// </summary>
    /// <param name="conductance"> The conductance, zero or positive; <c>U*A</c>, the variable typically given by a datasheet. </param>
    /// <param name="hotPressureDrop">
    /// The pressure drop of the <b>hot</b> stream through the exchanger: the difference between the hot stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <param name="coldPressureDrop">
    /// The pressure drop of the <b>cold</b> stream through the exchanger: the difference between the cold stream's
    /// inlet and outlet pressures, zero or positive.
    /// </param>
    /// <param name="zones"> The number of segments the exchange is solved in. At least one. </param>
    /// <returns> The specification, solved segmented at the given number of zones.</returns>
    public static HeatExchangerSpec AtUa(Quantity conductance, Quantity hotPressureDrop, Quantity coldPressureDrop, int zones)
    {
        // Checked before the conductance and the drops, so a bad zone count is reported ahead of
        // any other argument. DefaultZoneResolution, 10, always passes.
        if (zones < 1) throw new ArgumentOutOfRangeException(nameof(zones), zones, "zones must be at least 1.");
        return new Ua(SpecRules.Conductance(conductance, "conductance"), zones,
                      SpecRules.NonNegativeDrop(hotPressureDrop, "hotPressureDrop"),
                      SpecRules.NonNegativeDrop(coldPressureDrop, "coldPressureDrop")); 
    }
    
    /// <summary>
    /// The hot stream is cooled so that it leaves at the specified temperature.
    /// </summary>
    public sealed record HotOutletTemperature : HeatExchangerSpec
    {
        /// <summary>
        /// Internal, so outside the assembly a case comes only from the factories. The properties
        /// are get-only, so a with-expression copies the checked values but cannot change them.
        /// </summary>
        internal HotOutletTemperature(double temperature, double hotPressureDrop, double coldPressureDrop)
            : base(hotPressureDrop, coldPressureDrop) => Temperature = temperature;

        /// <summary>
        /// The target outlet temperature of the hot stream.
        /// </summary>
        public double Temperature { get; }
    }

    /// <summary>
    /// The cold stream is heated so that it leaves at the specified temperature.
    /// </summary>
    public sealed record ColdOutletTemperature : HeatExchangerSpec
    {
        /// <summary>
        /// Both temperature cases store a Temperature; which side the target belongs to is carried
        /// by the type alone.
        /// </summary>
        internal ColdOutletTemperature(double temperature, double hotPressureDrop, double coldPressureDrop)
            : base(hotPressureDrop, coldPressureDrop) => Temperature = temperature;

        /// <summary>
        /// The target outlet temperature of the cold stream.
        /// </summary>
        public double Temperature { get; }
    }

    /// <summary>
    /// The heat duty is specified directly.
    /// </summary>
    public sealed record Duty : HeatExchangerSpec
    {
        /// <summary>
        /// Coming from AtDuty, Power is already in watts and zero or positive.
        /// </summary>
        internal Duty(double power, double hotPressureDrop, double coldPressureDrop)
            : base(hotPressureDrop, coldPressureDrop) => Power = power;

        /// <summary>
        /// The heat moved from the stream on port 'hot' to the stream on port 'cold', in watts.
        /// </summary>
        public double Power { get; }
    }

    /// <summary>
    /// The conductance of the exchange is specified.
    /// </summary>
    public sealed record Ua : HeatExchangerSpec
    {
        /// <summary>
        /// AtUa guarantees at least one zone before this runs; this constructor does not check it
        /// again.
        /// </summary>
        internal Ua(double conductance, int zones, double hotPressureDrop, double coldPressureDrop)
            : base(hotPressureDrop, coldPressureDrop) => (Conductance, Zones) = (conductance, zones);

        /// <summary>
        /// The conductance of the heat exchange, the <c>U*A</c> product.
        /// </summary>
        public double Conductance { get; }
        /// <summary>
        /// The resolution of the segmented solve, at least one.
        /// </summary>
        public int Zones { get; }
    }
    

    /// <inheritdoc/>
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        // The type name is a fixed string rather than GetType(), so this text reads
        // HeatExchangerSpec whichever case runs it.
        stringBuilder.Append("HeatExchangerSpec");
        stringBuilder.Append(" { ");
        // The space separates the members from the closing brace. With zero drops the result is
        // "HeatExchangerSpec { HotPressureDrop = 0, ColdPressureDrop = 0 }".
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Appends the members of the specification to the builder.
    /// </summary>
    /// <param name="builder"> The builder the members are appended to. </param>
    /// <returns> Whether any members were appended. </returns>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack when
        // printing nests deeply.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("HotPressureDrop = ");
        // double.ToString uses the current culture, so the decimal separator in this text varies
        // by locale.
        builder.Append(HotPressureDrop.ToString());
        builder.Append(", ColdPressureDrop = ");
        builder.Append(ColdPressureDrop.ToString());
        // Always true, because both drops are written. Overriding members rely on it to put a
        // comma before their own values.
        return true;
    }
    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Mixes the same three values Equals compares, the type and both drops, so two equal specs
        // always hash alike.
        return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(HotPressureDrop)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(ColdPressureDrop);
    }

    /// <inheritdoc/>
    public virtual bool Equals(HeatExchangerSpec? other)
    {
        // EqualityContract keeps a Duty from equalling a Ua with the same drops. The double
        // comparer treats NaN as equal to NaN, unlike ==.
        return (object)this == other || ((object?)other != null && EqualityContract == other.EqualityContract && EqualityComparer<double>.Default.Equals(HotPressureDrop, other.HotPressureDrop) && EqualityComparer<double>.Default.Equals(ColdPressureDrop, other.ColdPressureDrop));
    }

    /// <summary>
    /// Create a new copy of the specification
    /// </summary>
    /// <param name="original"> The specification to copy. </param>
    protected HeatExchangerSpec([DisallowNull] HeatExchangerSpec original)
    {
        // Used when a spec is copied, as by a with-expression; the drops are copied without being
        // checked again.
        HotPressureDrop = original.HotPressureDrop;
        ColdPressureDrop = original.ColdPressureDrop;
    }
}
