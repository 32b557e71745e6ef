using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Mimebex.Engineering.Thermodynamics.Activity;

namespace Mimebex.Engineering.Thermodynamics.Electrolyte;

/// <summary>
/// The qualified brine salt list: the ion identities this model carries and their interaction
/// rows against water, read from the embedded interaction table (INTER.csv).
/// </summary>
public static class IonData
{
    /// <summary>
    /// This is the temperature, in kelvin (25 °C), about which IonSpecies.InteractionEnergy applies
    /// its linear slope.
    /// </summary>
    public const double ReferenceTemperature = 298.15;

    public const string Sodium = "Na+";

    public const string Chloride = "Cl-";

    /// <summary>
    /// The per-ion interaction rows against water, read from the embedded INTER.csv.
    /// </summary>
    private static readonly Lazy<Dictionary<string, InteractionRow>> Rows = new(LoadRows);

    /// <summary>The interaction energy, its linear temperature slope, and the alpha read from the
    /// table's HVALPHA column.</summary>
    private readonly record struct InteractionRow(double EnergyKelvin, double Slope, double Alpha);

    /// <summary>Reads each qualified ion's row against water, whichever way round the row is
    /// oriented, and refuses a table that lacks one.</summary>
    private static Dictionary<string, InteractionRow> LoadRows()
    {
        // LoadRows reads Identities, which is declared further down. That works only because Rows
        // is lazy, so this runs after every static initializer has finished.
        Dictionary<string, InteractionRow> rows = new(StringComparer.Ordinal);
        // The resource name must match the embedded path exactly. A missing resource surfaces on
        // the first access to Rows, not at type load.
        using (Stream? stream = typeof(IonData).Assembly.GetManifestResourceStream(
            "Mimebex.Engineering.Thermodynamics.Activity.Data.INTER.csv")
            ?? throw new UnreachableException("Embedded resource " +
            "Mimebex.Engineering.Thermodynamics.Activity.Data.INTER.csv is missing."))
        using (StreamReader reader = new(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true))
        {
            List<string[]> parsed = Csv.Parse(reader.ReadToEnd());
            // The table needs a header plus at least one data row, so a header-only file is
            // refused.
            if (parsed.Count < 2)
            {
                throw new UnreachableException("INTER.csv has no data rows.");
            }

            string[] header = parsed[0];
            // Columns are found by exact, case-sensitive header name, so the table's column order
            // is free but a renamed header throws.
            int component1 = Column(header, "COMP1");
            int component2 = Column(header, "COMP2");
            int alpha = Column(header, "HVALPHA");
            int energy = Column(header, "HVGIJ");
            int inverseEnergy = Column(header, "HVGJI");
            int slope = Column(header, "HVGIJT");
            int inverseSlope = Column(header, "HVGJIT");
            for (int row = 1; row < parsed.Count; row++)
            {
                string[] fields = parsed[row];

                // A trailing newline parses as a lone empty field.
                if (fields.Length == 1 && fields[0].Length == 0)
                {
                    continue;
                }
                // A row with too few or too many fields throws rather than being skipped.
                if (fields.Length != header.Length)
                {
                    throw new UnreachableException(
                        $"INTER.csv row {row + 1} has {fields.Length} fields; the header has {header.Length}.");
                }
                string c1 = fields[component1].Trim();
                string c2 = fields[component2].Trim();

                // Rows of an ion against water are oriented either way — the ion in COMP1 with
                // water in COMP2, or the reverse — so both orientations are checked.
                if (Identities.ContainsKey(c1) && string.Equals(c2, "water", StringComparison.Ordinal))
                {
                    // When the ion is in COMP1 the energy and slope come from HVGIJ and HVGIJT.
                    // When water is in COMP1 they come from HVGJI and HVGJIT, and alpha is shared
                    // either way. A later row for the same ion overwrites an earlier one, and rows
                    // for other pairs are ignored.
                    rows[c1] = new InteractionRow(Number(fields, energy, c1, c2, "HVGIJ"),
                        Number(fields, slope, c1, c2, "HVGIJT"), Number(fields, alpha, c1, c2, "HVALPHA"));
                }
                else if (Identities.ContainsKey(c2) && string.Equals(c1, "water", StringComparison.Ordinal))
                {
                    rows[c2] = new InteractionRow(Number(fields, inverseEnergy, c1, c2, "HVGJI"),
                        Number(fields, inverseSlope, c1, c2, "HVGJIT"), Number(fields, alpha, c1, c2, "HVALPHA"));
                }
            }

            // A table missing any qualified ion's row against water is refused whole.
            foreach (string qualified in Identities.Keys)
            {
                if (!rows.ContainsKey(qualified))
                {
                    throw new UnreachableException(
                        "INTER.csv has no ion row for " + qualified + " against water.");
                }
            }
            return rows;
        }
    }

    private static int Column(string[] header, string name)
    {
        for (int i = 0; i < header.Length; i++)
        {
            if (string.Equals(header[i], name, StringComparison.Ordinal))
            {
                return i;
            }
        }
        throw new UnreachableException("INTER.csv has no " + name + " column.");
    }

    /// <summary>
    /// Parsing uses the invariant culture with float style, so "1e-3" parses and a comma decimal
    /// separator throws.
    /// </summary>
    private static double Number(string[] fields, int index, string left, string right, string column)
    {
        string field = fields[index].Trim();
        if (!double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
        {
            throw new UnreachableException(
                $"INTER.csv row {left}/{right} has a non-numeric {column} of '{field}'.");
        }
        return value;
    }

    /// <summary>The qualified ions' diameters, charges, critical values, and acentric factors.</summary>
    private static readonly Dictionary<string, (double Diameter, int Charge, double Tc, double Pc, double Acentricity)> Identities = new(StringComparer.Ordinal)
    {
        [Sodium] = (2.356d, 1, 717.3d, 29089000d, 0.344d),
        [Chloride] = (3.187d, -1, 717.3d, 29089000d, 0.344d),
    };

    /// <summary>The qualified ion names — sodium and chloride.</summary>
    public static IReadOnlyList<string> QualifiedIonNames { get; } = [Sodium, Chloride];

    /// <summary>
    /// Returns false for null, for any name other than the exact, case-sensitive "Na+" or "Cl-", or
    /// for a name with no table row.
    /// </summary>
    public static bool TryGet(string name, out IonSpecies? species)
    {
        species = null;
        // The first call loads the table. Lazy caches a load failure and rethrows it on every
        // later call instead of returning false.
        if (name is null || !Identities.TryGetValue(name, out var identity) || !Rows.Value.TryGetValue(name, out InteractionRow row))
        {
            return false;
        }

        // Each call builds a fresh IonSpecies from the identity tuple and the table row.
        species = new IonSpecies
        {
            Name = name,
            Charge = identity.Charge,
            DiameterAngstrom = identity.Diameter,
            InteractionEnergyKelvin = row.EnergyKelvin,
            InteractionEnergySlope = row.Slope,
            CriticalTemperatureKelvin = identity.Tc,
            CriticalPressurePascal = identity.Pc,
            AcentricFactor = identity.Acentricity,
        };
        return true;
    }

    /// <summary>
    /// Every name TryGet rejects, null included, becomes an UnsupportedSaltException.
    /// </summary>
    public static IonSpecies Get(string name) =>
        TryGet(name, out IonSpecies? species) ? species! : throw new UnsupportedSaltException(name);
}
