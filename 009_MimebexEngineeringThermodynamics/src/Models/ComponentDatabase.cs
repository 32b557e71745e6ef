using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// Database of pure component properties.
/// Source: Reid, Prausnitz, Poling "The Properties of Gases and Liquids", 5th Edition (2001).
/// </summary>
public static class ComponentDatabase
{
    /// <summary>
    /// Names compare with OrdinalIgnoreCase, so "Methane", "METHANE" and "methane" hit the same
    /// entry. Two names that differ only in case cannot coexist, and the later Add replaces the
    /// earlier one.
    /// </summary>
    private static readonly Dictionary<string, Component> _components = new(System.StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Aliases use the same comparer but live in a separate table. Component names are tried first,
    /// so an alias spelled like a component name would never be reached.
    /// </summary>
    private static readonly Dictionary<string, string> _aliases = new(System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The static constructor runs once, before the first member access. Both tables are written
    /// only inside it, so afterwards they are only read and concurrent lookups see a fixed table.
    /// An exception thrown here would surface as TypeInitializationException on every later access
    /// to the class.
    /// </summary>
    static ComponentDatabase()
    {
        InitializeComponents();
        // AddAlias does not check its target, so running this after InitializeComponents is not
        // what validates the aliases. A misspelled target only fails at lookup time, as
        // KeyNotFoundException from the indexer in Get or TryGet.
        InitializeAliases();
    }

    /// <summary>
    /// Gets a component by name or alias.
    /// </summary>
    /// <param name="name">Component name or alias.</param>
    /// <returns>The component.</returns>
    /// <exception cref="KeyNotFoundException">If component not found.</exception>
    public static Component Get(string name)
    {
        // A null name makes Dictionary.TryGetValue throw ArgumentNullException. It is not reported
        // as "not found".
        if (_components.TryGetValue(name, out var component))
            return component;

        // The alias target is indexed directly. If that target was never added, this throws
        // KeyNotFoundException without the list of available names.
        if (_aliases.TryGetValue(name, out var canonicalName))
            return _components[canonicalName];

        // Only the first 20 keys are listed, and the trailing "..." is appended whatever the
        // count.
        throw new KeyNotFoundException($"Component '{name}' not found in database. " +
                                        $"Available components: {string.Join(", ", _components.Keys.Take(20))}...");
    }

    /// <summary>
    /// Tries to get a component by name or alias.
    /// </summary>
    /// <param name="name">Component name or alias.</param>
    /// <param name="component">The component if found.</param>
    /// <returns>True if found.</returns>
    public static bool TryGet(string name, out Component component)
    {
        // This uses the same lookup order as Get, names first and then aliases. A null name throws
        // here too instead of returning false.
        if (_components.TryGetValue(name, out component))
            return true;

        if (_aliases.TryGetValue(name, out var canonicalName))
        {
            // If the alias target is missing, this indexer throws, so TryGet does not return false
            // in that case.
            component = _components[canonicalName];
            return true;
        }

        // The out parameter must be assigned on every path, so callers get the default together with
        // false.
        component = default;
        return false;
    }

    /// <summary>
    /// Gets multiple components by name.
    /// </summary>
    /// <param name="names">Array of component names or aliases.</param>
    /// <returns>Array of components.</returns>
    public static Component[] Get(params string[] names)
    {
        // Results keep the input order, and a repeated name yields the same stored Component
        // twice. An empty array gives an empty result. The first unknown name throws, and the
        // partly filled array is dropped.
        var result = new Component[names.Length];
        for (int i = 0; i < names.Length; i++)
            result[i] = Get(names[i]);
        return result;
    }

    /// <summary>
    /// Lists all available component names.
    /// </summary>
    public static IEnumerable<string> ListComponents() => _components.Keys;

    /// <summary>
    /// Checks if a component exists.
    /// </summary>
    public static bool Contains(string name) =>
        _components.ContainsKey(name) || _aliases.ContainsKey(name);

    #region Database Initialization

    /// <summary>
    /// Indexer assignment means a second Add with the same name, in any casing, replaces the first
    /// entry without error.
    /// </summary>
    private static void Add(string name, double Tc, double Pc, double omega, double Mw,
                           double? Tb = null, double? Vc = null, double? Zc = null,
                           double? CpA = null, double? CpB = null, double? CpC = null, double? CpD = null, double? CpE = null,
                           double? CpTmin = null, double? CpTmax = null, double? parachor = null,
                           string idealGasCorrelation = null)
    {
        // The key and the stored Name keep the spelling passed here. Lookups in other casings
        // still succeed, but Name reports this spelling.
        _components[name] = new Component(
            Name: name,
            Tc: Tc,
            Pc: Pc,
            Omega: omega,
            Mw: Mw,
            Tb: Tb,
            Vc: Vc,
            Zc: Zc,
            CpA: CpA, CpB: CpB, CpC: CpC, CpD: CpD, CpE: CpE,
            CpTmin: CpTmin, CpTmax: CpTmax,
            Parachor: parachor,
            IdealGasCorrelation: idealGasCorrelation
        );
    }

    private static void AddAlias(string alias, string canonicalName)
    {
        // Indexer assignment means that registering an alias again silently points it at the new
        // target.
        _aliases[alias] = canonicalName;
    }

    /// <summary>
    /// Units follow from the numbers: Tc and Tb in K, Pc in Pa, Mw in kg/mol and Vc in m3/mol.
    /// Methane checks out as Zc = Pc·Vc/(R·Tc) = 4.599e6 × 9.86e-5 / (8.314 × 190.56) ≈ 0.286.
    /// Entries that name an idealGasCorrelation leave CpA through CpE null, and every other entry
    /// sets all five, with CpE zero throughout. Helium and argon set only CpA = 20.79, which is
    /// 5/2·R, the constant ideal-gas Cp of a monatomic gas. Omitted optional arguments stay null,
    /// such as parachor for neopentane, the aromatics and the C12 and C14–C20 paraffins.
    /// </summary>
    private static void InitializeComponents()
    {
        // === Light Hydrocarbons ===

        // Methane (C1)
        // Span & Wagner, J. Phys. Chem. Ref. Data 25, 1509 (1996) — ideal-gas Cp
        // IG correlation: Setzmann & Wagner 1991 (verified in REFPROP METHANE_IG.FLD, Cp0 column).
        Add("methane", 190.56, 4.599e6, 0.011, 0.01604, Tb: 111.66, Vc: 0.0000986, Zc: 0.286,
            CpTmin: 60.0, CpTmax: 3000.0,
            parachor: 77.0,
            idealGasCorrelation: "methane/setzmann-wagner-1991");

        // Ethane (C2)
        // Span & Wagner (1996) — ideal-gas Cp
        // IG correlation: Buecker & Wagner 2006 (verified in REFPROP ETHANE_IG.FLD, Cp0 column).
        Add("ethane", 305.32, 4.872e6, 0.099, 0.03007, Tb: 184.55, Vc: 0.0001455, Zc: 0.279,
            CpTmin: 90.0, CpTmax: 1500.0, parachor: 110.5,
            idealGasCorrelation: "ethane/buecker-wagner-2006");

        // Propane (C3)
        // Span & Wagner (1996) — ideal-gas Cp
        // IG correlation: Lemmon, McLinden & Wagner 2009 (verified in REFPROP PROPANE_IG.FLD, Cp0 column).
        Add("propane", 369.83, 4.248e6, 0.1520, 0.0441, Tb: 231.11, Vc: 0.0002, Zc: 0.276,
            CpTmin: 90.0, CpTmax: 1500.0, parachor: 150.3,
            idealGasCorrelation: "propane/lemmon-mclinden-wagner-2009");

        // n-Butane (nC4)
        // Cp: Putnam et al. (1987) [90-500 K]; Siegler et al. (2011) (Tsugawa et al. 1999 also used) [400-1500 K]
        // IG correlation: Buecker & Wagner 2006 (verified in REFPROP BUTANE_IG.FLD, Cp0 column).
        Add("n-butane", 425.12, 3.796e6, 0.2, 0.05812, Tb: 272.65, Vc: 0.000255, Zc: 0.274,
            CpTmin: 90.0, CpTmax: 1500.0, parachor: 189.9,
            idealGasCorrelation: "n-butane/buecker-wagner-2006");

        // iso-Butane (iC4)
        // Cp: Siegler et al. (2011) (Tsugawa et al. 1999 also used) [300-1500 K]. Not in Setzmann-Wagner 1991.
        // IG correlation: Buecker & Wagner 2006 (verified in REFPROP IBUTANE_IG.FLD, Cp0 column).
        Add("i-butane", 407.85, 3.64e6, 0.186, 0.05812, Tb: 261.43, Vc: 0.000263, Zc: 0.282,
            CpTmin: 90.0, CpTmax: 1500.0, parachor: 181.5,
            idealGasCorrelation: "i-butane/buecker-wagner-2006");

        // n-Pentane (nC5)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-pentane", 469.7, 3.37e6, 0.252, 0.07215, Tb: 309.22, Vc: 0.000313, Zc: 0.27,
            CpA: -3.626, CpB: 0.4873, CpC: -0.000258, CpD: 5.305e-8, CpE: 0.0,
            CpTmin: 143.0, CpTmax: 1500.0, parachor: 231.5);

        // iso-Pentane (iC5)
        // Cp coefficients: Poling et al. (2001) Table A.17
        Add("i-pentane", 460.4, 3.38e6, 0.229, 0.07215, Tb: 300.99, Vc: 0.000306, Zc: 0.27,
            CpA: -9.525, CpB: 0.5066, CpC: -0.0002729, CpD: 5.723e-8, CpE: 0.0,
            CpTmin: 114.0, CpTmax: 1500.0, parachor: 225.0);

        // neo-Pentane
        Add("neopentane", 433.78, 3.196e6, 0.196, 0.07215, Tb: 282.63, Vc: 0.000303, Zc: 0.269,
            CpA: -16.63, CpB: 0.5275, CpC: -0.0002639, CpD: 4.12e-8, CpE: 0.0,
            CpTmin: 257.0, CpTmax: 1500.0);

        // n-Hexane (nC6)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-hexane", 507.6, 3.025e6, 0.301, 0.08618, Tb: 341.88, Vc: 0.000368, Zc: 0.266,
            CpA: -4.413, CpB: 0.582, CpC: -0.0003119, CpD: 6.494e-8, CpE: 0.0,
            CpTmin: 178.0, CpTmax: 1500.0, parachor: 271.0);

        // n-Heptane (nC7)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-heptane", 540.2, 2.74e6, 0.35, 0.10021, Tb: 371.58, Vc: 0.000428, Zc: 0.261,
            CpA: -5.146, CpB: 0.6762, CpC: -0.0003651, CpD: 7.658e-8, CpE: 0.0,
            CpTmin: 182.0, CpTmax: 1500.0, parachor: 312.5);

        // === Light Ends n-Paraffins (C8-C11) ===

        // n-Octane (nC8)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-octane", 568.7, 2.49e6, 0.399, 0.11423, Tb: 398.83, Vc: 0.000486, Zc: 0.256,
            CpA: -6.096, CpB: 0.7712, CpC: -0.0004195, CpD: 8.855e-8, CpE: 0.0,
            CpTmin: 216.0, CpTmax: 1500.0, parachor: 351.5);

        // n-Nonane (nC9)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-nonane", 594.6, 2.29e6, 0.445, 0.12826, Tb: 423.97, Vc: 0.000548, Zc: 0.252,
            CpA: -6.789, CpB: 0.8653, CpC: -0.0004728, CpD: 1.002e-7, CpE: 0.0,
            CpTmin: 220.0, CpTmax: 1500.0, parachor: 391.1);

        // n-Decane (nC10)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-decane", 617.7, 2.11e6, 0.492, 0.14229, Tb: 447.3, Vc: 0.000603, Zc: 0.247,
            CpA: -7.913, CpB: 0.9609, CpC: -0.0005288, CpD: 1.131e-7, CpE: 0.0,
            CpTmin: 243.0, CpTmax: 1500.0, parachor: 431.15);

        // n-Undecane (nC11)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-undecane", 639.0, 1.95e6, 0.53, 0.15631, Tb: 469.1, Vc: 0.000660, Zc: 0.242,
            CpA: -8.39, CpB: 1.053, CpC: -0.0005799, CpD: 1.23e-7, CpE: 0.0,
            CpTmin: 248.0, CpTmax: 1500.0, parachor: 470.5);

        // === Light Ends n-Paraffins (C12-C20) ===

        // n-Dodecane (nC12)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-dodecane", 658.0, 1.82e6, 0.576, 0.17034, Tb: 489.5, Vc: 0.000713, Zc: 0.238,
            CpA: -9.328, CpB: 1.149, CpC: -0.000635, CpD: 1.36e-7, CpE: 0.0,
            CpTmin: 264.0, CpTmax: 1500.0);

        // n-Tridecane (nC13)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-tridecane", 675.0, 1.68e6, 0.617, 0.18436, Tb: 508.6, Vc: 0.00078, Zc: 0.234,
            CpA: -10.27, CpB: 1.244, CpC: -0.00069, CpD: 1.49e-7, CpE: 0.0,
            CpTmin: 268.0, CpTmax: 1500.0, parachor: 550.55);

        // n-Tetradecane (nC14)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-tetradecane", 693.0, 1.57e6, 0.643, 0.19839, Tb: 526.7, Vc: 0.00083, Zc: 0.23,
            CpA: -11.2, CpB: 1.339, CpC: -0.000744, CpD: 1.61e-7, CpE: 0.0,
            CpTmin: 279.0, CpTmax: 1500.0);

        // n-Pentadecane (nC15)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-pentadecane", 708.0, 1.48e6, 0.686, 0.21241, Tb: 543.8, Vc: 0.00088, Zc: 0.227,
            CpA: -12.14, CpB: 1.435, CpC: -0.000799, CpD: 1.74e-7, CpE: 0.0,
            CpTmin: 283.0, CpTmax: 1500.0);

        // n-Hexadecane (nC16)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-hexadecane", 717.0, 1.419e6, 0.742, 0.22644, Tb: 560.0, Vc: 0.00092, Zc: 0.224,
            CpA: -13.07, CpB: 1.53, CpC: -0.000854, CpD: 1.87e-7, CpE: 0.0,
            CpTmin: 291.0, CpTmax: 1500.0);

        // n-Heptadecane (nC17)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-heptadecane", 735.5, 1.363e6, 0.77, 0.24047, Tb: 575.2, Vc: 0.00097, Zc: 0.221,
            CpA: -14.01, CpB: 1.626, CpC: -0.000909, CpD: 1.99e-7, CpE: 0.0,
            CpTmin: 295.0, CpTmax: 1500.0);

        // n-Octadecane (nC18)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-octadecane", 747.0, 1.27e6, 0.811, 0.2545, Tb: 589.5, Vc: 0.00102, Zc: 0.218,
            CpA: -14.95, CpB: 1.721, CpC: -0.000964, CpD: 2.12e-7, CpE: 0.0,
            CpTmin: 301.0, CpTmax: 1500.0);

        // n-Nonadecane (nC19)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-nonadecane", 760.1, 1.247e6, 0.852, 0.26851, Tb: 603.1, Vc: 0.00107, Zc: 0.215,
            CpA: -15.88, CpB: 1.817, CpC: -0.001019, CpD: 2.25e-7, CpE: 0.0,
            CpTmin: 305.0, CpTmax: 1500.0);

        // n-Eicosane (nC20)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("n-eicosane", 767.0, 1.115e6, 0.907, 0.28254, Tb: 617.0, Vc: 0.00114, Zc: 0.213,
            CpA: -16.82, CpB: 1.912, CpC: -0.001073, CpD: 2.37e-7, CpE: 0.0,
            CpTmin: 310.0, CpTmax: 1500.0);

        // === Inorganic Compounds ===

        // Nitrogen
        // Cp coefficients: Poling et al. (2001) Table A.13
        Add("nitrogen", 126.2, 3.4e6, 0.037, 0.02801, Tb: 77.36, Vc: 0.0000895, Zc: 0.289,
            CpA: 29.0, CpB: -0.002188, CpC: 5.723e-6, CpD: -2.871e-9, CpE: 0.0e0,
            CpTmin: 50.0, CpTmax: 1500.0, parachor: 41.0);

        // Oxygen
        // Cp coefficients: Poling et al. (2001) Table A.13
        Add("oxygen", 154.58, 5.043e6, 0.022, 0.032, Tb: 90.2, Vc: 0.0000734, Zc: 0.288,
            CpA: 28.11, CpB: -3.68e-6, CpC: 0.00001746, CpD: -1.065e-8, CpE: 0.0,
            CpTmin: 50.0, CpTmax: 1500.0);

        // Hydrogen
        // Cp coefficients: Poling et al. (2001) Table A.13
        Add("hydrogen", 33.19, 1.313e6, -0.216, 0.00202, Tb: 20.28, Vc: 0.000065, Zc: 0.305,
            CpA: 27.14, CpB: 0.009274, CpC: -1.381e-5, CpD: 7.645e-9, CpE: 0.0e0,
            CpTmin: 250.0, CpTmax: 1500.0);

        // Carbon Dioxide
        // Span & Wagner, J. Phys. Chem. Ref. Data 25, 1509 (1996) — ideal-gas Cp
        // IG correlation: Span & Wagner 1996 (verified in REFPROP CO2_IG.FLD, Cp0 column).
        Add("carbon dioxide", 304.21, 7.383e6, 0.224, 0.04401, Tb: 194.67, Vc: 0.000094, Zc: 0.274,
            CpTmin: 100.0, CpTmax: 1500.0, parachor: 78.0,
            idealGasCorrelation: "carbon-dioxide/span-wagner-1996");

        // Hydrogen Sulfide
        // Cp coefficients: Poling et al. (2001) Table A.13
        Add("hydrogen sulfide", 373.53, 8.963e6, 0.094, 0.03408, Tb: 212.84, Vc: 0.0000985, Zc: 0.284,
            CpA: 31.94, CpB: 0.001436, CpC: 0.00002432, CpD: -1.176e-8, CpE: 0.0e0,
            CpTmin: 188.0, CpTmax: 1800.0);

        // Carbon Monoxide
        // Cp coefficients: Poling et al. (2001) Table A.13
        Add("carbon monoxide", 132.92, 3.499e6, 0.048, 0.02801, Tb: 81.7, Vc: 0.0000932, Zc: 0.295,
            CpA: 29.11, CpB: -0.002569, CpC: 0.000006761, CpD: -2.3e-9, CpE: 0.0e0,
            CpTmin: 60.0, CpTmax: 1500.0);

        // Water
        // Cp coefficients: Poling et al. (2001) Table A.13
        Add("water", 647.14, 2.2064e7, 0.344, 0.01802, Tb: 373.15, Vc: 0.000056, Zc: 0.229,
            CpA: 32.24, CpB: 0.001924, CpC: 0.00001055, CpD: -0.000000003596, CpE: 0.0e0,
            CpTmin: 100.0, CpTmax: 2000.0);

        // Helium
        // Cp coefficients: Poling et al. (2001) Table A.13; Reid et al. (1987) p.675 for transport
        Add("helium", 5.19, 227000, -0.39, 0.004, Tb: 4.22, Vc: 0.0000574, Zc: 0.301,
            CpA: 20.79, CpB: 0.0e0, CpC: 0.0e0, CpD: 0.0e0, CpE: 0.0e0,
            CpTmin: 4.0, CpTmax: 1500.0);

        // Argon
        // Cp coefficients: Poling et al. (2001) Table A.13
        Add("argon", 150.86, 4.898e6, 0.001, 0.03995, Tb: 87.3, Vc: 0.0000746, Zc: 0.291,
            CpA: 20.79, CpB: 0.0e0, CpC: 0.0e0, CpD: 0.0e0, CpE: 0.0e0,
            CpTmin: 84.0, CpTmax: 1500.0);

        // Ammonia
        // Cp coefficients: Poling et al. (2001) Table A.13
        Add("ammonia", 405.4, 1.1353e7, 0.256, 0.01703, Tb: 239.82, Vc: 0.0000725, Zc: 0.244,
            CpA: 27.31, CpB: 0.02383, CpC: 0.00001707, CpD: -1.185e-8, CpE: 0.0e0,
            CpTmin: 195.0, CpTmax: 1500.0);

        // === Gas Processing Components ===

        // Benzene (C6H6)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("benzene", 562.05, 4.895e6, 0.21, 0.07811, Tb: 353.24, Vc: 0.000259, Zc: 0.271,
            CpA: -33.92, CpB: 0.4739, CpC: -0.0003017, CpD: 7.13e-8, CpE: 0.0,
            CpTmin: 278.0, CpTmax: 1500.0);

        // Toluene (C7H8)
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("toluene", 591.75, 4.108e6, 0.264, 0.09214, Tb: 383.78, Vc: 0.000316, Zc: 0.264,
            CpA: -24.35, CpB: 0.5125, CpC: -0.0002765, CpD: 4.911e-8, CpE: 0.0,
            CpTmin: 178.0, CpTmax: 1500.0);

        // ethyl benzene
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("ethylbenzene", 617.15, 3.609e6, 0.303, 0.10617, Tb: 409.35, Vc: 0.000374, Zc: 0.263,
            CpA: -43.10, CpB: 0.7072, CpC: -0.0004811, CpD: 1.301e-7, CpE: 0.0,
            CpTmin: 178.0, CpTmax: 1500.0);

        // o-Xylene
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("o-xylene", 630.33, 3.732e6, 0.310, 0.10617, Tb: 417.58, Vc: 0.000369, Zc: 0.263,
            CpA: -15.85, CpB: 0.5962, CpC: -0.0003443, CpD: 7.528e-8, CpE: 0.0,
            CpTmin: 248.0, CpTmax: 1500.0);

        // m-Xylene
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("m-xylene", 617.05, 3.541e6, 0.326, 0.10617, Tb: 412.27, Vc: 0.000376, Zc: 0.259,
            CpA: -29.17, CpB: 0.6297, CpC: -0.0003747, CpD: 8.478e-8, CpE: 0.0,
            CpTmin: 226.0, CpTmax: 1500.0);

        // p-Xylene
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("p-xylene", 616.23, 3.511e6, 0.322, 0.10617, Tb: 411.51, Vc: 0.000379, Zc: 0.260,
            CpA: -25.09, CpB: 0.6042, CpC: -0.0003374, CpD: 6.82e-8, CpE: 0.0,
            CpTmin: 287.0, CpTmax: 1500.0);

        // cyclopentane
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("cyclopentane", 511.72, 4.502e6, 0.194, 0.07013, Tb: 322.4, Vc: 0.00026, Zc: 0.276,
            CpA: -53.95, CpB: 0.5445, CpC: -0.000318, CpD: 7.175e-8, CpE: 0.0,
            CpTmin: 179.0, CpTmax: 1500.0);


        // cyclohexane
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("cyclohexane", 553.58, 4.08e6, 0.21, 0.08416, Tb: 353.87, Vc: 0.000308, Zc: 0.273,
            CpA: -50.13, CpB: 0.6326, CpC: -0.0003642, CpD: 8.014e-8, CpE: 0.0,
            CpTmin: 279.0, CpTmax: 1500.0);

        // methyl cyclohexane
        // Cp coefficients: Poling et al. (2001) Table A.15
        Add("methylcyclohexane", 572.19, 3.471e6, 0.235, 0.09819, Tb: 374.08, Vc: 0.000368, Zc: 0.269,
            CpA: -61.85, CpB: 0.7598, CpC: -0.00046, CpD: 1.089e-7, CpE: 0.0,
            CpTmin: 146.0, CpTmax: 1500.0);

        // ethylene (C2H4)
        // Span et al. (2000) — ideal-gas Cp
        // IG correlation: Span et al. 2000 (verified in REFPROP ETHYLENE_IG.FLD, Cp0 column).
        Add("ethylene", 282.34, 5.041e6, 0.087, 0.02805, Tb: 169.42, Vc: 0.000131, Zc: 0.281,
            CpTmin: 50.0, CpTmax: 1500.0,
            idealGasCorrelation: "ethylene/smukala-span-wagner-2000");

        // propylene (C3H6)
        // Lemmon, Overhoff et al. 2010 — ideal-gas Cp
        // IG correlation: Lemmon & Overhoff 2010 (verified in REFPROP PROPYLEN_IG.FLD, Cp0 column).
        Add("propylene", 365.57, 4.6e6, 0.142, 0.04208, Tb: 225.46, Vc: 0.000184, Zc: 0.276,
            CpTmin: 90.0, CpTmax: 1000.0,
            idealGasCorrelation: "propylene/lemmon-overhoff-2010");

        // 1-butene (C4H8-1)
        // Lemmon & Ihmels 2005 + Deublein 1976 — ideal-gas Cp
        // IG correlation: Lemmon & Ihmels 2005 (verified in REFPROP BUTENE_IG.FLD, Cp0 column).
        Add("1-butene", 419.29, 4.02e6, 0.191, 0.05611, Tb: 266.91, Vc: 0.000241, Zc: 0.278,
            CpTmin: 90.0, CpTmax: 1500.0,
            idealGasCorrelation: "1-butene/lemmon-ihmels-2005");

        // methanol (MeOH)
        // Cp coefficients: Poling et al. (2001) Table A.12
        Add("methanol", 512.64, 8.097e6, 0.565, 0.03204, Tb: 337.69, Vc: 0.000118, Zc: 0.224,
            CpA: 21.15, CpB: 0.07092, CpC: 0.00002587, CpD: -0.00000002852, CpE: 0.0,
            CpTmin: 175.0, CpTmax: 1500.0);

        // ethanol (EtOH)
        // Cp coefficients: Poling et al. (2001) Table A.12
        Add("ethanol", 514.0, 6.137e6, 0.645, 0.04607, Tb: 351.8, Vc: 0.000167, Zc: 0.240,
            CpA: 9.014, CpB: 0.2141, CpC: -0.00008390, CpD: 0.000000001373, CpE: 0.0,
            CpTmin: 159, CpTmax: 1500.0);


        // ethylene glycol (MEG)
        // Cp coefficients: Design Institute for Physical Properties, AIChE (1999)
        Add("ethylene glycol", 719.0, 8.1e6, 0.507, 0.06206784, Tb: 470.65, Vc: 0.00018, Zc: 0.2439,
            CpA: 35.70, CpB: 0.2484, CpC: -0.0001497, CpD: 0.0000000301, CpE: 0.0,
            CpTmin: 273.0, CpTmax: 1000.0);

        // triethylene glycol (TEG)
        // Cp coefficients: Design Institute for Physical Properties, AIChE (1999)
        Add("triethylene glycol", 775.0, 3.3e6, 0.759, 0.15017296, Tb: 561.75, Vc: 0.000454, Zc: 0.2325,
            CpA: 86.40, CpB: 0.6008, CpC: -0.0003622, CpD: 0.0000000721, CpE: 0.0,
            CpTmin: 273.0, CpTmax: 1000.0);
    }

    /// <summary>
    /// Aliases are matched case-insensitively as well, so "co" resolves to carbon monoxide and "he"
    /// to helium. Components without an alias here, such as neopentane, the xylenes, the
    /// cycloalkanes or 1-butene, can be found only by their full name.
    /// </summary>
    private static void InitializeAliases()
    {
        // C1 aliases
        AddAlias("C1", "methane");
        AddAlias("CH4", "methane");

        // C2 aliases
        AddAlias("C2", "ethane");
        AddAlias("C2H6", "ethane");

        // C3 aliases
        AddAlias("C3", "propane");
        AddAlias("C3H8", "propane");

        // C4 aliases
        AddAlias("nC4", "n-butane");
        // A bare "C4" means n-butane, not i-butane. The same holds for C5 and heavier, where a
        // bare Cn always resolves to the normal paraffin.
        AddAlias("C4", "n-butane");
        AddAlias("n-C4", "n-butane");
        AddAlias("iC4", "i-butane");
        AddAlias("i-C4", "i-butane");
        // "isobutane" differs from the component name "i-butane", so both spellings reach the same
        // entry.
        AddAlias("isobutane", "i-butane");

        // C5 aliases
        AddAlias("nC5", "n-pentane");
        AddAlias("C5", "n-pentane");
        AddAlias("n-C5", "n-pentane");
        AddAlias("iC5", "i-pentane");
        AddAlias("i-C5", "i-pentane");
        // "isopentane" differs from the component name "i-pentane", so both spellings reach the
        // same entry.
        AddAlias("isopentane", "i-pentane");

        // Hexane and heavier
        AddAlias("nC6", "n-hexane");
        AddAlias("C6", "n-hexane");
        AddAlias("n-C6", "n-hexane");
        AddAlias("nC7", "n-heptane");
        AddAlias("C7", "n-heptane");
        AddAlias("n-C7", "n-heptane");

        // C8-C11 aliases
        AddAlias("nC8", "n-octane");
        AddAlias("C8", "n-octane");
        AddAlias("n-C8", "n-octane");
        AddAlias("nC9", "n-nonane");
        AddAlias("C9", "n-nonane");
        AddAlias("n-C9", "n-nonane");
        AddAlias("nC10", "n-decane");
        AddAlias("C10", "n-decane");
        AddAlias("n-C10", "n-decane");
        AddAlias("nC11", "n-undecane");
        AddAlias("C11", "n-undecane");
        AddAlias("n-C11", "n-undecane");

        // C12-C20 aliases
        AddAlias("nC12", "n-dodecane");
        AddAlias("C12", "n-dodecane");
        AddAlias("n-C12", "n-dodecane");
        AddAlias("nC13", "n-tridecane");
        AddAlias("C13", "n-tridecane");
        AddAlias("n-C13", "n-tridecane");
        AddAlias("nC14", "n-tetradecane");
        AddAlias("C14", "n-tetradecane");
        AddAlias("n-C14", "n-tetradecane");
        AddAlias("nC15", "n-pentadecane");
        AddAlias("C15", "n-pentadecane");
        AddAlias("n-C15", "n-pentadecane");
        AddAlias("nC16", "n-hexadecane");
        AddAlias("C16", "n-hexadecane");
        AddAlias("n-C16", "n-hexadecane");
        AddAlias("nC17", "n-heptadecane");
        AddAlias("C17", "n-heptadecane");
        AddAlias("n-C17", "n-heptadecane");
        AddAlias("nC18", "n-octadecane");
        AddAlias("C18", "n-octadecane");
        AddAlias("n-C18", "n-octadecane");
        AddAlias("nC19", "n-nonadecane");
        AddAlias("C19", "n-nonadecane");
        AddAlias("n-C19", "n-nonadecane");
        AddAlias("nC20", "n-eicosane");
        AddAlias("C20", "n-eicosane");
        AddAlias("n-C20", "n-eicosane");

        // Inorganic aliases
        AddAlias("N2", "nitrogen");
        AddAlias("O2", "oxygen");
        AddAlias("H2", "hydrogen");
        AddAlias("CO2", "carbon dioxide");
        AddAlias("H2S", "hydrogen sulfide");
        AddAlias("CO", "carbon monoxide");
        AddAlias("H2O", "water");
        AddAlias("He", "helium");
        AddAlias("Ar", "argon");
        AddAlias("NH3", "ammonia");

        // Gas processing component aliases
        AddAlias("C6H6", "benzene");
        AddAlias("C7H8", "toluene");
        AddAlias("C2H4", "ethylene");
        AddAlias("C3H6", "propylene");
        AddAlias("MeOH", "methanol");
        AddAlias("MEG", "ethylene glycol");
        // "EG", "MEG" and "monoethylene glycol" all resolve to the single "ethylene glycol" entry.
        AddAlias("EG", "ethylene glycol");
        AddAlias("monoethylene glycol", "ethylene glycol");
        AddAlias("TEG", "triethylene glycol");
        AddAlias("EtOH", "ethanol");
    }

    #endregion
}
