using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Properties;

/// <summary>
/// One (T, P) evaluated on every surface — the complete property set the cubic-EoS stack can give,
/// with the departure function and the ideal-gas contribution kept apart.
/// </summary>
/// <remarks>
/// <b>Departure.</b> These are the residual property surfaces: <see cref="Residual"/> is H − H°, S − S°,
/// CP − CP°, CV − CV°, V − RT/p and the derived state functions, measured from the ideal gas at the same
/// temperature and pressure (Poling 2001, §3.3).
/// <b>Units.</b> SI throughout — J/(mol·K), m³/mol, K/Pa.
/// </remarks>
public sealed class EosPropertyPack
{
  public double Temperature { get; }

  public double Pressure { get; }

  public Phase Phase { get; }

  /// <summary>pV/RT of the chosen phase.</summary>
  public double Z { get; }

  /// <summary>Ideal gas at (T, P) — H°, S° from <see cref="MixtureProperties"/>, CP° from the fit,
  /// Cv° = CP° − R, V = RT/P, a zero Joule–Thomson coefficient, κ = 1/P and α = 1/T.</summary>
  public EosPropertyValues Ideal { get; }

  public EosPropertyValues Residual { get; }

  public EosPropertyValues Sum { get; }

  public EosPropertyPack(double temperature, double pressure, Phase phase, double z,
    EosPropertyValues ideal, EosPropertyValues residual, EosPropertyValues sum)
  {
    Temperature = temperature;
    Pressure = pressure;
    Phase = phase;
    Z = z;
    Ideal = ideal;
    Residual = residual;
    Sum = sum;
  }
}

/// <summary>
/// The cubic-EoS property stack at a (T, P): every surface on one continuous solution branch.
/// </summary>
/// <remarks>
/// <b>Ideal gas.</b> H°(T) and S°(T, P) come from <see cref="MixtureProperties"/>, CP° from
/// <see cref="CubicEoS.CpIdealGas"/>; the ideal speed of sound is √(γ°·RT/M) with γ° = CP°/CV°.
/// <b>Sum.</b> Each total is the ideal contribution plus the departure.
/// </remarks>
public static class EosProperties
{
  /// <summary>
  /// All surfaces at (T, P), the specified branch.
  /// </summary>
  public static EosPropertyPack Evaluate(EosFluid fluid, double temperature, double pressure,
    Phase phase = Phase.Vapor)
  {
    ArgumentNullException.ThrowIfNull(fluid);
    var model = fluid.ToModel();
    return Evaluate(model.EoS, model.Mixture, temperature, pressure, phase);
  }

  /// <summary>
  /// Evaluates all surfaces for a cubic EoS and mixture.
  /// </summary>
  /// <remarks>
  /// The phase must be <see cref="Phase.Liquid"/> (smallest Z) or <see cref="Phase.Vapor"/> (largest Z);
  /// temperature, pressure, composition and the EoS's consistency with the mixture are validated first.
  /// </remarks>
  public static EosPropertyPack Evaluate(CubicEoS eos, Mixture mixture, double temperature,
    double pressure, Phase phase = Phase.Vapor)
  {
    const double R = 8.314462618;  // J/(mol·K)
    ArgumentNullException.ThrowIfNull(eos);
    ArgumentNullException.ThrowIfNull(mixture);
    // Any other phase value has no cubic root to pick, so it is rejected before any work is done.
    if (phase != Phase.Vapor && phase != Phase.Liquid)
      throw new ArgumentOutOfRangeException(nameof(phase), phase, "Phase must be Liquid (smallest Z) or Vapor (largest Z).");
    EosBounds.Temperature.Validate(temperature, nameof(temperature));
    EosBounds.Pressure.Validate(pressure, nameof(pressure));
    CompositionChecks.RequireFractions(mixture.MoleFractions);
    eos.ValidateConsistentWith(mixture);

    // The state is built only after all validation has passed.
    var state = new State(eos, mixture, temperature, pressure, phase);

    double idealH = MixtureProperties.EnthalpyIdealGas(mixture, temperature);
    double idealS = MixtureProperties.EntropyIdealGas(mixture, temperature, pressure);
    double idealCp = CubicEoS.CpIdealGas(temperature, mixture);

    double z = state.Z;
    // At 300 K and 1e5 Pa this is about 0.0249 m³/mol.
    double idealV = R * temperature / pressure;   // ideal gas at its own (T, P)
    // This relation holds only for the ideal gas; the real Cv comes from the state.
    double idealCv = idealCp - R;
    // With a volume translation the state's volume is used instead of Z·RT/P.
    double volume = eos.VolumeTranslation == null
      ? z * idealV                                // z·RT/p
      : state.MolarVolume;
    return new EosPropertyPack(temperature, pressure, phase, z,
      Contribution(idealH, idealS, idealCp, idealCv, idealV, temperature, pressure,
        jouleThomson: 0, speedOfSound: Math.Sqrt(idealCp / idealCv * R * temperature
                                                 / mixture.MolecularWeight),
        isothermalCompressibility: 1 / pressure, thermalExpansivity: 1 / temperature),
      Contribution(state.EnthalpyDeparture, state.EntropyDeparture, state.CpDeparture, state.Cv - idealCv,
        volume - idealV, temperature, pressure, state.JouleThomson,
        speedOfSound: state.SpeedOfSound - Math.Sqrt(idealCp / idealCv * R * temperature / mixture.MolecularWeight),
        isothermalCompressibility: state.IsothermalCompressibility - 1 / pressure, thermalExpansivity: state.ThermalExpansivity - 1 / temperature),
      Contribution(idealH + state.EnthalpyDeparture, idealS + state.EntropyDeparture,
        idealCp + state.CpDeparture, state.Cv, volume, temperature, pressure,
        state.JouleThomson, state.SpeedOfSound, state.IsothermalCompressibility, state.ThermalExpansivity));
  }

  /// <summary>Completes one contribution with U = H − PV, G = H − TS and A = U − TS.</summary>
  private static EosPropertyValues Contribution(double enthalpy, double entropy, double cp, double cv,
    double molarVolume, double temperature, double pressure, double jouleThomson,
    double speedOfSound, double isothermalCompressibility, double thermalExpansivity)
  {
    // Each contribution uses its own volume here; for the ideal part PV = RT.
    double internalEnergy = enthalpy - pressure * molarVolume;
    // mu is the molar Gibbs energy of this contribution.
    double mu = enthalpy - temperature * entropy;
    double helmholtz = internalEnergy - temperature * entropy;
    return new EosPropertyValues(mu, internalEnergy, helmholtz, enthalpy, entropy,
      cp, cv, molarVolume, jouleThomson, speedOfSound, isothermalCompressibility, thermalExpansivity);
  }
}
