namespace Mimebex.Eclipse.Common;

/// <summary>
/// ECLIPSE property names for grid/reservoir attributes. Use these constants rather than
/// hard-coded strings.
/// </summary>
public static class EclipsePropertyNames
{
    /// <summary>Porosity (fraction) per grid cell.</summary>
    public const string Poro = "PORO";

    /// <summary>Permeability in the I direction (mD) per grid cell.</summary>
    public const string Permx = "PERMX";

    /// <summary>Permeability in the J direction (mD) per grid cell.</summary>
    public const string Permy = "PERMY";

    /// <summary>Permeability in the K direction (mD) per grid cell.</summary>
    public const string Permz = "PERMZ";

    /// <summary>Net-to-gross ratio (fraction) per grid cell.</summary>
    public const string Ntg = "NTG";

    /// <summary>Cell size in the I direction (length units) per grid cell.</summary>
    public const string Dx = "DX";

    /// <summary>Cell size in the J direction (length units) per grid cell.</summary>
    public const string Dy = "DY";

    /// <summary>Cell size in the K direction (length units) per grid cell.</summary>
    public const string Dz = "DZ";

    /// <summary>Cell top depth (length units) per grid cell.</summary>
    public const string Tops = "TOPS";

    /// <summary>Pore volume (reservoir volume units) per grid cell.</summary>
    public const string Porv = "PORV";

    /// <summary>Cell activity flag per cell.</summary>
    public const string Actnum = "ACTNUM";

    /// <summary>Pore-volume multiplier grid per cell.</summary>
    public const string Multpv = "MULTPV";

    /// <summary>Transmissibility multiplier in the I direction per cell interface.</summary>
    public const string Multx = "MULTX";

    /// <summary>Transmissibility multiplier in the J direction per cell interface.</summary>
    public const string Multy = "MULTY";

    /// <summary>Transmissibility multiplier in the K direction per cell interface.</summary>
    public const string Multz = "MULTZ";

    /// <summary>Computed transmissibility in the I direction.</summary>
    public const string Tranx = "TRANX";

    /// <summary>Computed transmissibility in the J direction.</summary>
    public const string Trany = "TRANY";

    /// <summary>Computed transmissibility in the K direction.</summary>
    public const string Tranz = "TRANZ";

    /// <summary>Fluid-in-place region number per cell.</summary>
    public const string Fipnum = "FIPNUM";

    /// <summary>Saturation-function table region number per cell.</summary>
    public const string Satnum = "SATNUM";

    /// <summary>Equilibration region number per cell.</summary>
    public const string Eqlnum = "EQLNUM";

    /// <summary>PVT table region number per cell.</summary>
    public const string Pvtnum = "PVTNUM";

    /// <summary>Pressure (pressure units) per grid cell.</summary>
    public const string Pressure = "PRESSURE";

    /// <summary>Water saturation (fraction) per grid cell.</summary>
    public const string Swat = "SWAT";

    /// <summary>Gas saturation (fraction) per grid cell.</summary>
    public const string Sgas = "SGAS";

    /// <summary>Oil saturation (fraction) per grid cell.</summary>
    public const string Soil = "SOIL";

    /// <summary>Dissolved gas/oil ratio (surface volume per reservoir volume).</summary>
    public const string Rs = "RS";

    /// <summary>Vaporized oil/gas ratio (surface volume per reservoir volume).</summary>
    public const string Rv = "RV";

    /// <summary>Bubble-point pressure (pressure units).</summary>
    public const string Pbub = "PBUB";

    /// <summary>Dew-point pressure (pressure units).</summary>
    public const string Pdew = "PDEW";

    /// <summary>Water–oil capillary pressure P_cWO (pressure units).</summary>
    public const string Ppcw = "PPCW";

    /// <summary>Saturated vaporized oil/gas ratio (surface volume per reservoir volume).</summary>
    public const string Rvsat = "RVSAT";

    /// <summary>Saturated dissolved gas/oil ratio (surface volume per reservoir volume).</summary>
    public const string Rssat = "RSSAT";

    /// <summary>Cell or well depth (length units).</summary>
    public const string Depth = "DEPTH";

    /// <summary>Connection pressure (pressure units) per well connection.</summary>
    public const string Conpres = "CONPRES";

    /// <summary>Connection depth (length units) per well connection.</summary>
    public const string Condepth = "CONDEPTH";

    /// <summary>I grid coordinate of a well connection.</summary>
    public const string Conipos = "CONIPOS";

    /// <summary>J grid coordinate of a well connection.</summary>
    public const string Conjpos = "CONJPOS";

    /// <summary>K grid coordinate of a well connection.</summary>
    public const string Conkpos = "CONKPOS";
}
