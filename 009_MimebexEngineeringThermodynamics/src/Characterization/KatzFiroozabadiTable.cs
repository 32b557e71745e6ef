using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Characterization;

/// <summary>
/// Katz-Firoozabadi lumped single-carbon-number (SCN) pseudo-component properties for C6 through C45.
/// <para>
/// Each row is molar mass (g/mol), normal boiling point (°R), specific gravity, critical temperature
/// (°R), critical pressure (psia), acentric factor, and critical volume in ft³/lb-mol. On the upper
/// rows C21..C45 the critical volume is the Ahmed volume per pound scaled by the molar mass.
/// </para>
/// </summary>
public static class KatzFiroozabadiTable
{
    /// <summary>
    /// Catalog (<see cref="ComponentKind.SCN"/>) component for a carbon number from C6 through C45, in SI:
    /// molar mass kg/mol, normal boiling point K, critical temperature K, critical pressure Pa, acentric
    /// factor, and critical volume. Throws when the carbon number is outside the table.
    /// </summary>
    public static Component Get(int carbonNumber)
    {
        // The message repeats the C6–C45 wording that TryGet checks. If the range constants
        // change, it must be updated by hand.
        if (!TryGet(carbonNumber, out Component component))
            throw new ArgumentOutOfRangeException(nameof(carbonNumber),
                $"Carbon number {carbonNumber} is not in the Katz-Firoozabadi table (C6–C45).");
        return component;
    }

    /// <summary>
    /// Attempts to return the catalog component for the given carbon number. A carbon number inside the
    /// C6–C45 range without a direct row is linearly interpolated between the two bracketing rows.
    /// Carbon numbers outside the range yield <c>false</c> without throwing.
    /// </summary>
    public static bool TryGet(int carbonNumber, out Component component)
    {
        // A direct row is preferred. Every integer from 6 to 45 has a row, so the interpolation
        // branch below runs only for a carbon number in range that lacks a row.
        if (_table.TryGetValue(carbonNumber, out ScnEntry entry))
        {
            component = ToComponent(carbonNumber, entry);
            return true;
        }
        // FindBracketingEntries would also leave one side null outside the range. This check skips
        // the two key scans in that case.
        if (carbonNumber >= FirstCarbonNumber && carbonNumber <= LastCarbonNumber)
        {
            var bracket = FindBracketingEntries(carbonNumber);
            if (bracket.Lower is { } lo && bracket.Upper is { } hi)
            {
                component = Interpolate(carbonNumber, lo.cn, lo.e, hi.cn, hi.e);
                return true;
            }
        }
        // On false the component is null despite its non-nullable type, so callers must test the
        // return value.
        component = default!;
        return false;
    }

    /// <summary>
    /// The table's specific gravity for a carbon number, interpolating linearly between the bracketing
    /// rows when there is no direct row. Throws when the carbon number is outside the table.
    /// </summary>
    public static double SpecificGravity(int carbonNumber)
    {
        if (_table.TryGetValue(carbonNumber, out ScnEntry entry))
            return entry.Sg;
        // The brackets are found before the range test. Outside C6–C45 one side is null and the
        // method throws instead.
        var bracket = FindBracketingEntries(carbonNumber);
        if (Contains(carbonNumber) && bracket.Lower is { } lo && bracket.Upper is { } hi)
        {
            // Example: with only rows 20 and 22, carbon number 21 gives frac = (21 − 20) / (22 −
            // 20) = 0.5.
            double frac = (double)(carbonNumber - lo.cn) / (hi.cn - lo.cn);
            return lo.e.Sg + frac * (hi.e.Sg - lo.e.Sg);
        }
        throw new ArgumentOutOfRangeException(nameof(carbonNumber), carbonNumber,
            $"Carbon number {carbonNumber} is not in the Katz-Firoozabadi table (C6–C45).");
    }

    /// <summary>
    /// The table's specific gravity at a continuous molar mass (g/mol), linearly interpolating between
    /// the bracketing rows on molar mass. A molar mass at or below C6 (84 g/mol) takes the first row's
    /// values; at or above C45 (539 g/mol) it takes the last row's.
    /// </summary>
    public static double SpecificGravityAtMolarMass(double molarMassGramsPerMol)
        => AtMolarMass(molarMassGramsPerMol).Sg;

    private static ScnEntry AtMolarMass(double molarMassGramsPerMol)
    {
        // Below C6 the first row's properties are reused unchanged, critical volume included, but
        // the requested molar mass is kept. So 70 g/mol comes back with C6's boiling point, Tc and
        // Pc.
        if (molarMassGramsPerMol <= s_byMolarMass[0].Mw)
            return s_byMolarMass[0] with { Mw = molarMassGramsPerMol };
        // Above C45 the last row's properties are reused, but the critical volume is dropped
        // rather than held at C45's value.
        if (molarMassGramsPerMol >= s_byMolarMass[^1].Mw)
            return s_byMolarMass[^1] with { Mw = molarMassGramsPerMol, VcFt3 = null };

        // The scan starts at 1 because the first row is already excluded. It always stops before
        // the end because the target is below the last row's molar mass, and it leaves lower.Mw <
        // target ≤ upper.Mw.
        int hi = 1;
        while (molarMassGramsPerMol > s_byMolarMass[hi].Mw) hi++;
        var lower = s_byMolarMass[hi - 1];
        var upper = s_byMolarMass[hi];

        // The rows' molar masses strictly increase, so the denominator is positive. Example: 100
        // g/mol lies between C7 (96) and C8 (107), so frac = 4/11 ≈ 0.364 and SG = 0.727 + 0.364 ×
        // 0.022 ≈ 0.735.
        double frac = (molarMassGramsPerMol - lower.Mw) / (upper.Mw - lower.Mw);
        static double Lerp(double a, double b, double f) => a + f * (b - a);

        return new ScnEntry(
            Mw: molarMassGramsPerMol,
            TbR: Lerp(lower.TbR, upper.TbR, frac),
            Sg: Lerp(lower.Sg, upper.Sg, frac),
            TcR: Lerp(lower.TcR, upper.TcR, frac),
            PcPsia: Lerp(lower.PcPsia, upper.PcPsia, frac),
            Omega: Lerp(lower.Omega, upper.Omega, frac),
            VcFt3: lower.VcFt3 is { } va && upper.VcFt3 is { } vb ? Lerp(va, vb, frac) : null);
    }

    /// <summary>
    /// An SCN pseudo-component at the real molar mass <paramref name="molarMassGramsPerMol"/> (g/mol): every
    /// table property is linearly interpolated on molar mass between the bracketing rows, and the result
    /// is a catalog (<see cref="ComponentKind.SCN"/>) component named <c>"C{cn}"</c>.
    /// </summary>
    internal static Component AtMolarMass(int carbonNumber, double molarMassGramsPerMol)
        => ToComponent(carbonNumber, AtMolarMass(molarMassGramsPerMol));

    /// <summary>
    /// The catalog components for every carbon number from <paramref name="from"/> to
    /// <paramref name="to"/> inclusive, ascending. Bounds outside C6–C45 throw.
    /// </summary>
    public static Component[] GetRange(int from, int to)
    {
        // Only the outer ends are checked. If from is greater than to, the loop never runs and the
        // array is empty.
        ArgumentOutOfRangeException.ThrowIfLessThan(from, FirstCarbonNumber);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(to, LastCarbonNumber);
        List<Component> components = new();
        for (int cn = from; cn <= to; cn++)
            if (TryGet(cn, out Component component))
                components.Add(component);
        return components.ToArray();
    }

    /// <summary>Whether the carbon number falls inside the table's C6–C45 range.</summary>
    public static bool Contains(int carbonNumber) => carbonNumber >= FirstCarbonNumber && carbonNumber <= LastCarbonNumber;

    /// <summary>The carbon numbers with a direct table row (C6–C45, no half-steps), ascending.</summary>
    public static IEnumerable<int> AvailableCarbonNumbers() => _table.Keys.OrderBy(k => k);

    // -------------------------------------------------------------------------
    // Private data
    // -------------------------------------------------------------------------

    /// <summary>
    /// A raw Katz-Firoozabadi row: molar mass (g/mol), TBP (°R), specific gravity, critical temperature
    /// (°R), critical pressure (psia), acentric factor, and the critical volume (ft³/lb-mol).
    /// </summary>
    private readonly record struct ScnEntry(double Mw, double TbR, double Sg, double TcR, double PcPsia, double Omega, double? VcFt3);

    /// <summary>
    /// This converts a volume per pound to a volume per pound-mole by multiplying by the molar
    /// mass. Example: C21 gives 0.06394 × 291 ≈ 18.61 ft³/lb-mol.
    /// </summary>
    private static ScnEntry Ahmed(double mw, double tbR, double sg, double tcR, double pcPsia, double omega, double vcFt3PerLb)
        => new(mw, tbR, sg, tcR, pcPsia, omega, vcFt3PerLb * mw);

    /// <summary>
    /// Projects a raw row onto the SI Component schema: molar mass kg/mol, boiling point K, critical
    /// temperature K, critical pressure Pa (6894.757 Pa per psia), and critical volume m³/mol
    /// (6.242796057614462e-05 m³/mol per ft³/lb-mol).
    /// </summary>
    private static Component ToComponent(int cn, ScnEntry e)
    {
        string name = $"C{cn}";
        // Rankine to kelvin divides by 1.8. Example: C7's 985.6 °R becomes about 547.6 K.
        double tcK = e.TcR / 1.8;
        // Example: C7's 453.1 psia is about 3.124 MPa.
        double pcPa = e.PcPsia * 6894.757;
        double omega = e.Omega;
        double mwKgPerMol = e.Mw / 1000.0;
        double tbK = e.TbR / 1.8;
        // Example: C7's 6.8 ft³/lb-mol is about 4.245e-4 m³/mol. A row without a volume stays
        // null.
        double? vcM3 = e.VcFt3 is { } v ? v * 6.242796057614462e-05 : null;

        // Zc and the heat-capacity fields are left null. The table's gravity is available only
        // through SpecificGravity(int).
        double? cp = (double?)null;
        return new Component(
            Name: name,
            Tc: tcK, Pc: pcPa, Omega: omega, Mw: mwKgPerMol,
            Tb: tbK, Vc: vcM3, Zc: cp,
            Kind: ComponentKind.SCN, CarbonNumber: (int?)cn,
            CpA: cp, CpB: cp, CpC: cp, CpD: cp, CpE: cp,
            CpTmin: cp, CpTmax: cp);
    }

    /// <summary>The nearest tabulable row strictly below the target, or null.</summary>
    private static (int cn, ScnEntry e)? FindLower(int target)
    {
        int? best = null;
        // This is a full scan of the keys, so the result does not depend on the dictionary's
        // enumeration order.
        foreach (int k in _table.Keys)
            if (k < target && (best is null || k > best.Value)) best = k;
        return best is null ? null : (best.Value, _table[best.Value]);
    }

    /// <summary>The nearest tabulable row strictly above the target, or null.</summary>
    private static (int cn, ScnEntry e)? FindUpper(int target)
    {
        int? best = null;
        foreach (int k in _table.Keys)
            if (k > target && (best is null || k < best.Value)) best = k;
        return best is null ? null : (best.Value, _table[best.Value]);
    }

    /// <summary>The tabulable row bracketing the target — strictly below and strictly above — or null on a side.</summary>
    private static ((int cn, ScnEntry e)? Lower, (int cn, ScnEntry e)? Upper) FindBracketingEntries(int target)
        => (FindLower(target), FindUpper(target));

    /// <summary>Linearly interpolates a component between two bracketing table rows' values.</summary>
    private static Component Interpolate(int cn, int cnLo, ScnEntry lo, int cnHi, ScnEntry hi)
    {
        // Carbon numbers are integers, so the cast keeps the fraction from truncating to 0.
        // Example: 21 between rows 20 and 22 gives 0.5.
        double frac = (double)(cn - cnLo) / (cnHi - cnLo);
        static double Lerp(double a, double b, double f) => a + f * (b - a);
        static double? LerpN(double? a, double? b, double f) => a is { } va && b is { } vb ? Lerp(va, vb, f) : null;

        var entry = new ScnEntry(
            Mw: Lerp(lo.Mw, hi.Mw, frac),
            TbR: Lerp(lo.TbR, hi.TbR, frac),
            Sg: Lerp(lo.Sg, hi.Sg, frac),
            TcR: Lerp(lo.TcR, hi.TcR, frac),
            PcPsia: Lerp(lo.PcPsia, hi.PcPsia, frac),
            Omega: Lerp(lo.Omega, hi.Omega, frac),
            VcFt3: LerpN(lo.VcFt3, hi.VcFt3, frac));

        return ToComponent(cn, entry);
    }

    /// <summary>
    /// The Katz-Firoozabadi SCN table: molar mass (g/mol), TBP (°R), specific gravity, critical
    /// temperature (°R), critical pressure (psia), acentric factor, and critical volume (ft³/lb-mol).
    /// Rows C6..C20 give the critical volume directly; rows C21..C45 give the Ahmed volume per pound,
    /// scaled by the molar mass.
    /// </summary>
    private static readonly Dictionary<int, ScnEntry> _table = new Dictionary<int, ScnEntry>
    {
        [6] = new(Mw: 84, TbR: 607.4, Sg: 0.690, TcR: 914.2, PcPsia: 483, Omega: 0.250, VcFt3: 5.6),
        [7] = new(Mw: 96, TbR: 658.3, Sg: 0.727, TcR: 985.6, PcPsia: 453.1, Omega: 0.280, VcFt3: 6.8),
        [8] = new(Mw: 107, TbR: 702.3, Sg: 0.749, TcR: 1036.2, PcPsia: 419, Omega: 0.312, VcFt3: 7.9),
        [9] = new(Mw: 121, TbR: 748.4, Sg: 0.768, TcR: 1087.8, PcPsia: 383, Omega: 0.348, VcFt3: 9.4),
        [10] = new(Mw: 134, TbR: 791.1, Sg: 0.782, TcR: 1128.1, PcPsia: 351, Omega: 0.385, VcFt3: 10.7),
        [11] = new(Mw: 147, TbR: 829.8, Sg: 0.793, TcR: 1166.1, PcPsia: 325, Omega: 0.440, VcFt3: 12.0),
        [12] = new(Mw: 161, TbR: 867.1, Sg: 0.804, TcR: 1202.9, PcPsia: 302, Omega: 0.492, VcFt3: 13.3),
        [13] = new(Mw: 175, TbR: 901.6, Sg: 0.815, TcR: 1236.2, PcPsia: 286, Omega: 0.530, VcFt3: 14.6),
        [14] = new(Mw: 190, TbR: 933.6, Sg: 0.826, TcR: 1270.0, PcPsia: 270, Omega: 0.571, VcFt3: 16.0),
        [15] = new(Mw: 206, TbR: 965.6, Sg: 0.836, TcR: 1304.0, PcPsia: 255, Omega: 0.609, VcFt3: 17.5),
        [16] = new(Mw: 222, TbR: 994.7, Sg: 0.843, TcR: 1334.8, PcPsia: 236, Omega: 0.638, VcFt3: 18.7),
        [17] = new(Mw: 237, TbR: 1023.3, Sg: 0.851, TcR: 1365.2, PcPsia: 222, Omega: 0.671, VcFt3: 20.1),
        [18] = new(Mw: 251, TbR: 1049.5, Sg: 0.856, TcR: 1392.2, PcPsia: 214, Omega: 0.699, VcFt3: 21.3),
        [19] = new(Mw: 263, TbR: 1073.1, Sg: 0.861, TcR: 1417.0, PcPsia: 207, Omega: 0.725, VcFt3: 22.4),
        [20] = new(Mw: 275, TbR: 1096.2, Sg: 0.866, TcR: 1440.0, PcPsia: 200, Omega: 0.750, VcFt3: 23.6),
        [21] = Ahmed(291, 1124.0, 0.871, 1442.0, 200.0, 0.717, 0.06394),
        [22] = Ahmed(300, 1146.0, 0.876, 1461.0, 193.0, 0.743, 0.06402),
        [23] = Ahmed(312, 1167.0, 0.881, 1480.0, 188.0, 0.768, 0.06408),
        [24] = Ahmed(324, 1187.0, 0.885, 1497.0, 182.0, 0.793, 0.06417),
        [25] = Ahmed(337, 1207.0, 0.888, 1515.0, 177.0, 0.819, 0.06431),
        [26] = Ahmed(349, 1226.0, 0.892, 1531.0, 173.0, 0.844, 0.06438),
        [27] = Ahmed(360, 1244.0, 0.896, 1547.0, 169.0, 0.868, 0.06443),
        [28] = Ahmed(372, 1262.0, 0.899, 1562.0, 165.0, 0.894, 0.06454),
        [29] = Ahmed(382, 1277.0, 0.902, 1574.0, 161.0, 0.915, 0.06459),
        [30] = Ahmed(394, 1294.0, 0.905, 1589.0, 158.0, 0.941, 0.06468),
        [31] = Ahmed(404, 1310.0, 0.909, 1603.0, 143.0, 0.897, 0.06469),
        [32] = Ahmed(415, 1326.0, 0.912, 1616.0, 138.0, 0.909, 0.0647500),
        [33] = Ahmed(426, 1341.0, 0.915, 1629.0, 134.0, 0.921, 0.06480),
        [34] = Ahmed(437, 1355.0, 0.917, 1640.0, 130.0, 0.932, 0.06489),
        [35] = Ahmed(445, 1368.0, 0.920, 1651.0, 127.0, 0.942, 0.06490),
        [36] = Ahmed(456, 1382.0, 0.922, 1662.0, 124.0, 0.954, 0.064990),
        [37] = Ahmed(464, 1394.0, 0.925, 1673.0, 121.0, 0.964, 0.06499),
        [38] = Ahmed(475, 1407.0, 0.927, 1683.0, 118.0, 0.975, 0.0650600),
        [39] = Ahmed(484, 1419.0, 0.929, 1693.0, 115.0, 0.985, 0.065110),
        [40] = Ahmed(495, 1432.0, 0.931, 1703.0, 112.0, 0.997, 0.0651700),
        [41] = Ahmed(502, 1442.0, 0.933, 1712.0, 110.0, 1.006, 0.0652000),
        [42] = Ahmed(512, 1453.0, 0.934, 1720.0, 108.0, 1.016, 0.0652900),
        [43] = Ahmed(521, 1464.0, 0.936, 1729.0, 105.0, 1.026, 0.0653200),
        [44] = Ahmed(531, 1477.0, 0.938, 1739.0, 103.0, 1.038, 0.0653800),
        [45] = Ahmed(539, 1487.0, 0.940, 1747.0, 101.0, 1.048, 0.0654000),
    };

    /// <summary>
    /// These bounds must match the table's smallest and largest keys. s_byMolarMass is built from
    /// _table, and static initialisers run in textual order, so it must stay declared after the
    /// table.
    /// </summary>
    private const int FirstCarbonNumber = 6;
    private const int LastCarbonNumber = 45;

    /// <summary>
    /// The same table rows sorted by ascending molar mass — the axis the continuous characterisation
    /// interpolates along.
    /// </summary>
    private static readonly ScnEntry[] s_byMolarMass = _table.Values.OrderBy(e => e.Mw).ToArray();
}
