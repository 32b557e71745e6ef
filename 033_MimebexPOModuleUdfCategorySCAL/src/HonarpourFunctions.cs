/*
 * Turns Honarpour relative permeability correlations into spreadsheet functions, grouped by fluid
 * system, rock type and wettability. Each pair of functions shares one model class, builds it anew
 * from its arguments on every call, and reads either the oil curve or the water or gas curve at
 * the given saturation. The inputs differ by group: water-oil sandstone takes porosity, water-wet
 * carbonate adds permeability, and intermediate-wet carbonate needs only Swi and Sorw. The gas-oil
 * carbonate pair adds air permeability and porosity to the sandstone gas-oil set. Only the four
 * water-oil sandstone functions carry the Memoized attribute.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.SCAL.WaterOil;
using Mimebex.Engineering.SCAL.GasOil;


namespace Mimebex.PO.Module.Udf.Category.SCAL;

/// <summary>
/// Stateless; nothing links the functions except shared argument names. A worksheet must pass
/// matching rock and saturation inputs to both members of a pair to get two curves of one model.
/// </summary>
public static class HonarpourFunctions
{
    #region WW sand

    /// <summary>
    /// Water-wet sandstone oil curve. Swi, Sorw and porosity go to the constructor in worksheet
    /// order, and Sw is the only value used at evaluation. Marked Memoized, unlike the carbonate
    /// and gas-oil functions.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Sand.WW.Krow",
        Description = "Calculates oil relative permeability using Honarpour (1982) correlation for water wet sandstone and conglomerate, [fraction]."
    )]
    [Memoized]
    public static double KrowHonarpourSandWaterWet(
        [ExcelUDFParameter(
            UnicodeName = "Sw",
            Description = "Water saturation, [fraction]."
        )]
        double Sw,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible (minimal) water saturation, [fraction]."
        )]
        double Swi,

        [ExcelUDFParameter(
            UnicodeName = "Sorw",
            Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
        )]
        double Sorw,

        [ExcelUDFParameter(
            UnicodeName = "porosity",
            Description = "Porosity, [fraction]."
            )]
        double porosity
    )
    {
        // The model is created per call; Sw picks the point on the curve that the other three
        // inputs fix.
        return new HonarpourWaterWetSandRelPerm(Swi, Sorw, porosity).Krow(Sw);
    }

    /// <summary>
    /// Water curve partner of KrowHonarpourSandWaterWet, with the same constructor arguments. Keep
    /// both signatures in step so one set of rock inputs serves both cells.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Sand.WW.Krw",
        Description = "Calculates water relative permeability using Honarpour (1982) correlation for water wet sandstone and conglomerate, [fraction]."
    )]
    [Memoized]
    public static double KrwHonarpourSandWaterWet(
            [ExcelUDFParameter(
                UnicodeName = "Sw",
                Description = "Water saturation, [fraction]."
            )]
            double Sw,

            [ExcelUDFParameter(
                UnicodeName = "Swi",
                Description = "Irreducible (minimal) water saturation, [fraction]."
            )]
            double Swi,

            [ExcelUDFParameter(
                UnicodeName = "Sorw",
                Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
            )]
            double Sorw,

            [ExcelUDFParameter(
                UnicodeName = "porosity",
                Description = "Porosity, [fraction]."
                )]
            double porosity
    )
    {
        // Same construction as the oil curve, read with Krw instead of Krow.
        return new HonarpourWaterWetSandRelPerm(Swi, Sorw, porosity).Krw(Sw);
    }
    #endregion

    #region IW sand

    /// <summary>
    /// Intermediate-wet counterpart of the water-wet sandstone pair: same inputs in the same order,
    /// a different model class, and also marked Memoized.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Sand.IW.Krow",
        Description = "Calculates oil relative permeability using Honarpour (1982) correlation for intermediately wet sandstone and conglomerate, [fraction]."
    )]
    [Memoized]
    public static double KrowHonarpourSandIW(
        [ExcelUDFParameter(
            UnicodeName = "Sw",
            Description = "Water saturation, [fraction]."
        )]
        double Sw,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible (minimal) water saturation, [fraction]."
        )]
        double Swi,

        [ExcelUDFParameter(
            UnicodeName = "Sorw",
            Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
        )]
        double Sorw,

        [ExcelUDFParameter(
            UnicodeName = "porosity",
            Description = "Porosity, [fraction]."
            )]
        double porosity
    )
    {
        // Only the class differs from the water-wet oil call, so switching wettability on a sheet
        // changes the function name, not the arguments.
        return new HonarpourInterWetSandRelPerm(Swi, Sorw, porosity).Krow(Sw);
    }

    /// <summary>
    /// Water curve for intermediate-wet sandstone, paired with KrowHonarpourSandIW and taking the
    /// same four arguments.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Sand.IW.Krw",
        Description = "Calculates water relative permeability using Honarpour (1982) correlation for intermediately wet sandstone and conglomerate, [fraction]."
    )]
    [Memoized]
    public static double KrwHonarpourSandIW(
            [ExcelUDFParameter(
                UnicodeName = "Sw",
                Description = "Water saturation, [fraction]."
            )]
            double Sw,

            [ExcelUDFParameter(
                UnicodeName = "Swi",
                Description = "Irreducible (minimal) water saturation, [fraction]."
            )]
            double Swi,

            [ExcelUDFParameter(
                UnicodeName = "Sorw",
                Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
            )]
            double Sorw,

            [ExcelUDFParameter(
                UnicodeName = "porosity",
                Description = "Porosity, [fraction]."
                )]
            double porosity
    )
    {
        // Built from the same three rock inputs as its oil partner, read with Krw.
        return new HonarpourInterWetSandRelPerm(Swi, Sorw, porosity).Krw(Sw);
    }
    #endregion

    #region WW Carb

    /// <summary>
    /// Water-wet carbonate adds permeability k after porosity, so this pair takes five arguments
    /// against four for sandstone. The water curve is declared before the oil curve here. Neither
    /// function in this group is marked Memoized.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Carb.WW.Krw",
        Description = "Calculates water relative permeability using Honarpour (1982) correlation for water wet limestone and dolomite, [fraction]."
    )]
    public static double KrwHonarpourCarbWaterWet(
            [ExcelUDFParameter(
                UnicodeName = "Sw",
                Description = "Water saturation, [fraction]."
            )]
            double Sw,

            [ExcelUDFParameter(
                UnicodeName = "Swi",
                Description = "Irreducible (minimal) water saturation, [fraction]."
            )]
            double Swi,

            [ExcelUDFParameter(
                UnicodeName = "Sorw",
                Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
            )]
            double Sorw,

            [ExcelUDFParameter(
                UnicodeName = "porosity",
                Description = "Porosity, [fraction]."
                )]
            double porosity,

            [ExcelUDFParameter(
                UnicodeName = "K",
                Description = "Permeability, [mD]."
                )]
            double k
    )
    {
        // k goes last to the constructor, matching its last place in the worksheet argument list;
        // Sw is read per call.
        return new HonarpourWaterWetCarbRelPerm(Swi, Sorw, porosity, k).Krw(Sw);
    }

    /// <summary>
    /// Oil curve partner of KrwHonarpourCarbWaterWet, with identical inputs in identical order.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Carb.WW.Krow",
        Description = "Calculates oil relative permeability using Honarpour (1982) correlation for water wet limestone and dolomite, [fraction]."
    )]
    public static double KrowHonarpourCarbWaterWet(
        [ExcelUDFParameter(
            UnicodeName = "Sw",
            Description = "Water saturation, [fraction]."
        )]
        double Sw,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible (minimal) water saturation, [fraction]."
        )]
        double Swi,

        [ExcelUDFParameter(
            UnicodeName = "Sorw",
            Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
        )]
        double Sorw,

        [ExcelUDFParameter(
            UnicodeName = "porosity",
            Description = "Porosity, [fraction]."
            )]
        double porosity,

        [ExcelUDFParameter(
            UnicodeName = "K",
            Description = "Permeability, [mD]."
            )]
        double k
    )
    {
        // Same four constructor arguments as the water curve, read with Krow.
        return new HonarpourWaterWetCarbRelPerm(Swi, Sorw, porosity, k).Krow(Sw);
    }

    #endregion

    #region IW Carb

    /// <summary>
    /// Intermediate-wet carbonate takes no porosity or permeability; the model is built from Swi
    /// and Sorw alone, so this pair has three worksheet arguments.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Carb.IW.Krw",
        Description = "Calculates water relative permeability using Honarpour (1982) correlation for intermediately wet limestone and dolomite, [fraction]."
    )]
    public static double KrwHonarpourCarbIW(
            [ExcelUDFParameter(
                UnicodeName = "Sw",
                Description = "Water saturation, [fraction]."
            )]
            double Sw,

            [ExcelUDFParameter(
                UnicodeName = "Swi",
                Description = "Irreducible (minimal) water saturation, [fraction]."
            )]
            double Swi,

            [ExcelUDFParameter(
                UnicodeName = "Sorw",
                Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
            )]
            double Sorw
    )
    {
        // Only the two saturation endpoints define this curve, and Sw is the value read at
        // evaluation.
        return new HonarpourInterWetCarbRelPerm(Swi, Sorw).Krw(Sw);
    }

    /// <summary>
    /// Oil curve partner of KrwHonarpourCarbIW, with the same two constructor inputs.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Carb.IW.Krow",
        Description = "Calculates oil relative permeability using Honarpour (1982) correlation for intermediately wet limestone and dolomite, [fraction]."
    )]
    public static double KrowHonarpourCarbIW(
        [ExcelUDFParameter(
            UnicodeName = "Sw",
            Description = "Water saturation, [fraction]."
        )]
        double Sw,

        [ExcelUDFParameter(
            UnicodeName = "Swi",
            Description = "Irreducible (minimal) water saturation, [fraction]."
        )]
        double Swi,

        [ExcelUDFParameter(
            UnicodeName = "Sorw",
            Description = "Residual (minimal) oil saturation after water flooding, [fraction]."
        )]
        double Sorw
    )
    {
        // Same construction as the water curve, read with Krow.
        return new HonarpourInterWetCarbRelPerm(Swi, Sorw).Krow(Sw);
    }
    #endregion

    #region GasOil sand

    /// <summary>
    /// Gas-oil sandstone: the running variable is gas saturation Sg, and Swi becomes a fixed curve
    /// input alongside Sgc, Sorg and the gas endpoint krgAtSorg. The constructor order matches the
    /// worksheet order after Sg.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Sand.GasOil.Krog",
        Description = "Calculates oil relative permeability in gas-oil system using Honarpour (1982) Eq A-4 for sandstone and conglomerate, [fraction]."
    )]
    public static double KrogHonarpourSandGasOil(
            [ExcelUDFParameter(
                UnicodeName = "Sg",
                Description = "Gas saturation, [fraction]."
            )]
            double Sg,

            [ExcelUDFParameter(
                UnicodeName = "Sgc",
                Description = "Critical gas saturation, [fraction]."
            )]
            double Sgc,

            [ExcelUDFParameter(
                UnicodeName = "Swi",
                Description = "Irreducible water saturation, [fraction]."
            )]
            double Swi,

            [ExcelUDFParameter(
                UnicodeName = "Sorg",
                Description = "Residual oil saturation to gas, [fraction]."
            )]
            double Sorg,

            [ExcelUDFParameter(
                UnicodeName = "krgAtSorg",
                Description = "Gas relative permeability at residual oil saturation (endpoint), [fraction]."
            )]
            double krgAtSorg
    )
    {
        // Both gas-oil sandstone functions build the model from the same four values, so krgAtSorg
        // is required here as well as for the gas curve.
        return new HonarpourGasOilSandRelPerm(Sgc, Swi, Sorg, krgAtSorg).Krog(Sg);
    }

    /// <summary>
    /// Gas curve partner of KrogHonarpourSandGasOil, with the same inputs in the same order.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Sand.GasOil.Krg",
        Description = "Calculates gas relative permeability in gas-oil system using Honarpour (1982) Eq A-5 for sandstone and conglomerate, [fraction]."
    )]
    public static double KrgHonarpourSandGasOil(
            [ExcelUDFParameter(
                UnicodeName = "Sg",
                Description = "Gas saturation, [fraction]."
            )]
            double Sg,

            [ExcelUDFParameter(
                UnicodeName = "Sgc",
                Description = "Critical gas saturation, [fraction]."
            )]
            double Sgc,

            [ExcelUDFParameter(
                UnicodeName = "Swi",
                Description = "Irreducible water saturation, [fraction]."
            )]
            double Swi,

            [ExcelUDFParameter(
                UnicodeName = "Sorg",
                Description = "Residual oil saturation to gas, [fraction]."
            )]
            double Sorg,

            [ExcelUDFParameter(
                UnicodeName = "krgAtSorg",
                Description = "Gas relative permeability at residual oil saturation (endpoint), [fraction]."
            )]
            double krgAtSorg
    )
    {
        // Same construction as the oil curve, read with Krg at Sg.
        return new HonarpourGasOilSandRelPerm(Sgc, Swi, Sorg, krgAtSorg).Krg(Sg);
    }
    #endregion

    #region GasOil carbonate

    /// <summary>
    /// Gas-oil carbonate extends the sandstone set with air permeability ka and porosity, appended
    /// in that order to both the worksheet arguments and the constructor.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Carb.GasOil.Krog",
        Description = "Calculates oil relative permeability in gas-oil system using Honarpour (1982) Eq A-9 for limestone and dolomite, [fraction]."
    )]
    public static double KrogHonarpourCarbGasOil(
            [ExcelUDFParameter(
                UnicodeName = "Sg",
                Description = "Gas saturation, [fraction]."
            )]
            double Sg,

            [ExcelUDFParameter(
                UnicodeName = "Sgc",
                Description = "Critical gas saturation, [fraction]."
            )]
            double Sgc,

            [ExcelUDFParameter(
                UnicodeName = "Swi",
                Description = "Irreducible water saturation, [fraction]."
            )]
            double Swi,

            [ExcelUDFParameter(
                UnicodeName = "Sorg",
                Description = "Residual oil saturation to gas, [fraction]."
            )]
            double Sorg,

            [ExcelUDFParameter(
                UnicodeName = "krgAtSorg",
                Description = "Gas relative permeability at residual oil saturation (endpoint), [fraction]."
            )]
            double krgAtSorg,

            [ExcelUDFParameter(
                UnicodeName = "Ka",
                Description = "Air permeability, [mD]."
            )]
            double ka,

            [ExcelUDFParameter(
                UnicodeName = "porosity",
                Description = "Porosity, [fraction]."
            )]
            double porosity
    )
    {
        // Six constructor values fix the curve, and Sg is the only per-call saturation.
        return new HonarpourGasOilCarbRelPerm(Sgc, Swi, Sorg, krgAtSorg, ka, porosity).Krog(Sg);
    }

    /// <summary>
    /// Gas curve partner of KrogHonarpourCarbGasOil; keep the two seven-argument lists identical so
    /// one row of inputs feeds both.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.Honarpour.Carb.GasOil.Krg",
        Description = "Calculates gas relative permeability in gas-oil system using Honarpour (1982) Eq A-10 for limestone and dolomite, [fraction]."
    )]
    public static double KrgHonarpourCarbGasOil(
            [ExcelUDFParameter(
                UnicodeName = "Sg",
                Description = "Gas saturation, [fraction]."
            )]
            double Sg,

            [ExcelUDFParameter(
                UnicodeName = "Sgc",
                Description = "Critical gas saturation, [fraction]."
            )]
            double Sgc,

            [ExcelUDFParameter(
                UnicodeName = "Swi",
                Description = "Irreducible water saturation, [fraction]."
            )]
            double Swi,

            [ExcelUDFParameter(
                UnicodeName = "Sorg",
                Description = "Residual oil saturation to gas, [fraction]."
            )]
            double Sorg,

            [ExcelUDFParameter(
                UnicodeName = "krgAtSorg",
                Description = "Gas relative permeability at residual oil saturation (endpoint), [fraction]."
            )]
            double krgAtSorg,

            [ExcelUDFParameter(
                UnicodeName = "Ka",
                Description = "Air permeability, [mD]."
            )]
            double ka,

            [ExcelUDFParameter(
                UnicodeName = "porosity",
                Description = "Porosity, [fraction]."
            )]
            double porosity
    )
    {
        // Same construction as the oil curve, read with Krg.
        return new HonarpourGasOilCarbRelPerm(Sgc, Swi, Sorg, krgAtSorg, ka, porosity).Krg(Sg);
    }
    #endregion
}
