using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// Van der Waals &amp; Platteeuw's (1959) statistics for gas hydrates, with Langmuir constants in the
/// Parrish–Prausnitz form, after Sloan &amp; Koh, <i>Clathrate Hydrates of Natural Gases</i> (3rd ed., 2008,
/// ISBN 978-0-8493-9077-0) — Chapter 7.
/// </summary>
/// <remarks>
/// <para>
/// The unit cell of the crystal is the same everywhere in the structure (2 small + 6 large cavities in
/// 46 water, or 16+8 in 136), so the fraction of cavities of each kind that are filled is enough, and
/// that fraction follows a Langmuir isotherm in the guest's fugacity,
/// <c>θ = C·f / (1 + Σⱼ C_j·f_j)</c>. Only the fugacities of the components that actually occupy cavities
/// appear.
/// </para>
/// <para>
/// Which of the two structures forms is, as everywhere else in this stack, the frontier — the one at the
/// lower water chemical potential — so for a pure guest TP-flash recovers the hydrate pressure itself.
/// </para>
/// </remarks>
public sealed class VdwpHydrate : ISolidPhaseModel
{
  // ─────────────────────────── constants ───────────────────────────

  private const string ResourceName = "Mimebex.Engineering.Thermodynamics.Solids.Data.hydrate.json";
  private const double PaPerBar = 1.0e5;

  // ───────────────────────────── data ──────────────────────────────

  private sealed record HydrateData(HydrateGuest[] Guests);

  private sealed record HydrateGuest(
    string Name,
    [property: JsonPropertyName("I-small")] Langmuir SmallI,
    [property: JsonPropertyName("I-large")] Langmuir LargeI,
    [property: JsonPropertyName("II-small")] Langmuir SmallII,
    [property: JsonPropertyName("II-large")] Langmuir LargeII);

  private sealed record Langmuir(double A, double B);

  /// <summary>
  /// Lazy's default mode parses the resource once, even under concurrent first use.
  /// </summary>
  private static readonly Lazy<HydrateData> Data = new(Load);  // parsed on first use

  private static HydrateData Load()
  {
    using var stream = typeof(VdwpHydrate).Assembly.GetManifestResourceStream(ResourceName)
      ?? throw new UnreachableException($"Embedded resource {ResourceName} is missing.");
    // JSON keys may differ in case from the record property names, except where JsonPropertyName
    // fixes them.
    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
    return JsonSerializer.Deserialize<HydrateData>(stream, options)
      ?? throw new UnreachableException($"Embedded resource {ResourceName} is empty.");
  }

  /// <summary>The database's name for a component, or its own name where the database lacks it.</summary>
  internal static string Name(Component c) =>
    ComponentDatabase.TryGet(c.Name, out var known) ? known.Name : c.Name;

  // ───────────────────────────── state ─────────────────────────────
  //
  // The Langmuir constants of each component in each cavity, from the fit: C = (A/T)·exp(B/T), and 0 where
  // the component cannot occupy that cavity.

  private readonly Component[] _components;
  private readonly int _water;
  private readonly (double A, double B)[,,] _langmuir;  // component [i], structure [0 sI, 1 sII], [0 small, 1 large]

  /// <summary>Builds the model for these components; water must be among them.</summary>
  public VdwpHydrate(IReadOnlyList<Component> components)
  {
    ArgumentNullException.ThrowIfNull(components);
    _components = [.. components];
    // Matching is exact and case-sensitive on the database name, and the first match wins.
    _water = Array.FindIndex(_components, c => Name(c) == "water");
    if (_water < 0) throw new ArgumentException("A hydrate needs water among the components.", nameof(components));
    _langmuir = new (double, double)[_components.Length, 2, 2];
    for (int i = 0; i < _components.Length; i++)
    {
      // Guests are matched on the same resolved name that is used to find water.
      var guest = Data.Value.Guests.FirstOrDefault(g => g.Name == Name(_components[i]));
      if (guest == null) continue;                 // water, or a component hydrates do not include
      _langmuir[i, 0, 0] = (guest.SmallI.A, guest.SmallI.B);
      _langmuir[i, 0, 1] = (guest.LargeI.A, guest.LargeI.B);
      _langmuir[i, 1, 0] = (guest.SmallII.A, guest.SmallII.B);
      _langmuir[i, 1, 1] = (guest.LargeII.A, guest.LargeII.B);
    }
  }

  /// <summary>The components this model was fitted to — those that form hydrates with water.</summary>
  public static IReadOnlyList<string> GuestNames =>
    Data.Value.Guests.Select(g => g.Name).ToArray();

  /// <inheritdoc/>
  public IReadOnlyList<Component> Components => _components;

  /// <summary>
  /// A component counts as a guest only if at least one cavity has a nonzero A.
  /// </summary>
  private bool IsGuest(int i) =>
    _langmuir[i, 0, 0].A != 0 || _langmuir[i, 0, 1].A != 0 || _langmuir[i, 1, 0].A != 0 || _langmuir[i, 1, 1].A != 0;

  /// <summary>
  /// Whether any component that forms a hydrate is present alongside water. Without one there is
  /// nothing to stabilise.
  /// </summary>
  public bool CanForm(ReadOnlySpan<double> z)
  {
    // The negated comparison also rejects a NaN water fraction.
    if (z.Length != _components.Length || !(z[_water] > 0)) return false;
    for (int i = 0; i < z.Length; i++)
      if (i != _water && z[i] > 0 && IsGuest(i)) return true;
    return false;
  }

  // ─────────────────────── empty-lattice data ──────────────────────

  /// <summary>
  /// Vapour pressure of the empty water lattice, Pa, fitted as ln(P/atm) = A + B/T. This is P°_w in
  /// ln f°_w = ln P°_w + ΔV°(P − P°_w)/RT, and it is <i>not</i> ice's vapour pressure.
  /// </summary>
  public static double EmptyLatticeVapourPressure(HydrateStructure structure, double T)
  {
    var (a, b) = EmptyLattice[(int)structure];
    // 101325 converts atm to Pa. For sI at 273.15 K: 17.44 − 6003.9/273.15 ≈ −4.54, which gives
    // about 0.0107 atm, or roughly 1080 Pa.
    return Math.Exp(a + b / T) * 101325;
  }

  /// <summary>
  /// Molar volume of the empty lattice, m³/mol, at T in K (the fit itself is in °C).
  /// </summary>
  public static double EmptyLatticeMolarVolume(HydrateStructure structure, double T)
  {
    var (v0, c1, c2, c3) = LatticeVolume[(int)structure];
    double t = T - 273.15;
    // 1e-6 converts cm³ to m³, so sI at 0 °C gives 22.35e-6 m³/mol.
    return 1e-6 * v0 * (1 + c1 * t + c2 * t * t + c3 * t * t * t);
  }

  // The fitted data: the Langmuir constants, read from the embedded JSON under Solids/Data, and the
  // empty-lattice vapour pressure and molar volumes below. Volume with T in °C:
  // V = 1e-6·V0·(1 + C1·T + C2·T² + C3·T³).

  // (A, B) of ln(P/atm) = A + B/T: sI and sII.
  private static readonly (double A, double B)[] EmptyLattice =
  [
    (17.44, -6003.9),   // sI
    (17.332, -6017.6),  // sII
  ];

  // (V0 in cm³/mol, C1, C2, C3): sI and sII.
  private static readonly (double V0, double C1, double C2, double C3)[] LatticeVolume =
  [
    (22.35, 0.00031075, 5.9537e-07, 1.3707e-10),   // sI
    (22.57, 0.00019335, 2.1768e-07, -1.4786e-10),  // sII
  ];

  // Cavities of each kind per water molecule — (1/23, 3/23) and (2/17, 1/17) — since the lattice does not
  // change as it fills.
  private static readonly (double Small, double Large)[] CavitiesPerWater =
  [
    (2.0 / 46.0, 6.0 / 46.0),    // sI
    (16.0 / 136.0, 8.0 / 136.0), // sII
  ];

  // ─────────────────────────── evaluation ──────────────────────────

  /// <inheritdoc/>
  public SolidPhase Evaluate(double T, double P, ReadOnlySpan<double> fluidLnFugacities) =>
    Hydrate(T, P, fluidLnFugacities);

  /// <summary>Which hydrate forms at this T, P and fluid composition — the one of lowest water
  /// chemical potential, by that chemical potential itself.</summary>
  /// <remarks>
  /// For a two-component system the Gibbs phase rule allows a single hydrate phase at each T and P
  /// <i>given</i> the phases in equilibrium with it; with several guests it does not, and the crystal
  /// is a mixture of cage occupancies. Either way the question has one answer — the structure whose
  /// water is the most stable. <c>fluidLnFugacities</c> are the <i>co-existing fluid phase's</i>
  /// fugacities, as <see cref="ISolidPhaseModel.Evaluate"/> supplies them.
  /// </remarks>
  /// <param name="T">Temperature, K.</param>
  /// <param name="P">Pressure, Pa.</param>
  /// <param name="fluidLnFugacities">Natural logs of the co-existing fluid phase's fugacities in Pa.</param>
  public HydratePhase Hydrate(double T, double P, ReadOnlySpan<double> fluidLnFugacities)
  {
    const double R = 8.314462618;  // J/(mol·K)
    int nc = _components.Length;
    if (fluidLnFugacities.Length != nc)
      throw new ArgumentException($"{fluidLnFugacities.Length} fugacities for {nc} components.", nameof(fluidLnFugacities));
    var f = new double[nc];
    // A log-fugacity of −∞ gives a zero fugacity, so that component adds nothing to any cavity.
    for (int i = 0; i < nc; i++) f[i] = Math.Exp(fluidLnFugacities[i]);

    HydratePhase? best = null;
    foreach (var structure in new[] { HydrateStructure.StructureI, HydrateStructure.StructureII })
    {
      var (vSmall, vLarge) = CavitiesPerWater[(int)structure];

      // ln f_w = ln P°_w + Σ ν ln(1 − Σθ) + ΔV°(P − P°_w)/RT, with P°_w the empty lattice's own vapour
      // pressure. Carried as a log, like every other fugacity here.
      var theta = Occupancy(structure, largeCavity: false, T, f, out var lnEmptySmall);
      var theta2 = Occupancy(structure, largeCavity: true, T, f, out var lnEmptyLarge);
      double p0 = EmptyLatticeVapourPressure(structure, T);
      // Each lnEmpty is ≤ 0, so filling cavities always lowers the water fugacity below that of
      // the empty lattice.
      double lnFw = Math.Log(p0)
        + vSmall * lnEmptySmall + vLarge * lnEmptyLarge
        + EmptyLatticeMolarVolume(structure, T) * (P - p0) / (R * T);

      // A structure replaces the current best only when its water log-fugacity is strictly lower,
      // so on an exact tie sI, which is evaluated first, is kept.
      if (best == null || lnFw < best.WaterLnFugacity)
      {
        var z = new double[nc];
        var duals = new double[nc];
        z[_water] = 1;
        double total = 1;
        for (int i = 0; i < nc; i++)
        {
          duals[i] = double.NaN;
          if (i == _water) continue;
          // Per water molecule, so water + guest needs no further bookkeeping.
          double s = vSmall * theta[i] + vLarge * theta2[i];
          if (s > 0) { z[i] = s; total += s; duals[i] = 0; }
        }
        // Worked example for sI with one guest, θ_small 0.9 and θ_large 0.95: s = 2/46·0.9 +
        // 6/46·0.95 ≈ 0.163, total ≈ 1.163, so water ≈ 0.86 and the guest ≈ 0.14.
        for (int i = 0; i < nc; i++) z[i] /= total;
        // Only water gets a dual: the gap between the crystal's water log-fugacity and the
        // fluid's. Guests in the crystal carry 0 and absent components carry NaN.
        duals[_water] = lnFw - fluidLnFugacities[_water];

        // Structure enum values double as indices into every table here, so StructureI must stay 0
        // and StructureII 1.
        best = new HydratePhase((int)structure == 0 ? "sI" : "sII",
          [.. z], [.. duals], structure, [.. theta], [.. theta2], lnFw);
      }
    }
    // The loop always runs twice and the first pass always sets best, so best is never null here.
    return best!;
  }

  /// <summary>
  /// Langmuir constants C = (A/T)·exp(B/T) for one guest in one cavity of one structure. Zero where the
  /// guest cannot sit in that cavity at all.
  /// </summary>
  private double LangmuirConstant(int component, HydrateStructure structure, bool largeCavity, double T)
  {
    var (A, B) = _langmuir[component, (int)structure, largeCavity ? 1 : 0];
    // Components the constructor skipped keep the default (0, 0) in every cavity.
    if (A == 0 && B == 0) return 0;
    return (A / T) * Math.Exp(B / T);
  }

  /// <summary>Fraction of one cavity kind of a structure that each component fills, with the log of
  /// the empty fraction returned as <c>out lnEmpty</c>.</summary>
  private double[] Occupancy(HydrateStructure structure, bool largeCavity, double T,
    double[] fugacity, out double lnEmpty)
  {
    int nc = _components.Length;
    var theta = new double[nc];
    double s = 1;                                                // 1 + Σ_j C_j f_j
    for (int i = 0; i < nc; i++)
    {
      double c = LangmuirConstant(i, structure, largeCavity, T);
      theta[i] = c * fugacity[i];
      s += theta[i];
    }
    // The fractions sum to below 1 because s includes the empty term. For example, C·f = 3 in one
    // cavity gives s = 4, θ = 0.75 and lnEmpty = −ln 4.
    for (int i = 0; i < nc; i++) theta[i] /= s;
    lnEmpty = -Math.Log(s);                                      // ln of the empty fraction
    return theta;
  }
}
