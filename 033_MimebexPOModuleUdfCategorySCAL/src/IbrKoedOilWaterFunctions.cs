/*
 * Exposes oil-water relative permeability functions by the Ibrahim-Koederitz correlation as Krow
 * and Krw pairs. There is one pair for each rock type (sandstone or carbonate) combined with each
 * wettability class (strongly water-wet, water-wet, intermediate-wet and oil-wet). Every function
 * builds a new model object from its arguments and evaluates one curve at water saturation Sw, so
 * nothing is shared between calls. Most pairs take Swi, Sorw, Swc, porosity and K; strongly
 * water-wet carbonate drops porosity and K, and intermediate-wet and oil-wet sandstone take only
 * Swi and Sorw. Within each pair the constructor arguments are identical.
 */
using Mimebex.Engineering.SCAL.WaterOil;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.SCAL;

/// <summary>
/// Oil-water relative permeability functions using Ibrahim-Koederitz correlation formulation.
/// </summary>
public static class IbrKoedOilWaterFunctions
{
    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Sand.SWW.Krow",
        Description = "Calculates oil relative permeability using Ibrahim-Koederitz correlation for strongly water-wet sandstone, [fraction].")]
    public static double KrowIKSandStrongWaterWet(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Here the constructor order matches the worksheet order once Sw is removed: Swi, Sorw,
        // Swc, porosity, k. Sw goes only to Krow. All five constructor arguments are doubles, so a
        // reordered call would still compile and would silently give a different curve.
        return new IbrKoedStrongWaterWetSandRelPerm(Swi, Sorw, Swc, porosity, k).Krow(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Sand.SWW.Krw",
        Description = "Calculates water relative permeability using Ibrahim-Koederitz correlation for strongly water-wet sandstone, [fraction].")]
    public static double KrwIKSandStrongWaterWet(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Builds the same strongly water-wet sandstone model as the Krow function above and reads
        // the water curve Krw at the same Sw. A Krow/Krw pair filled down one Sw column therefore
        // describes a single model.
        return new IbrKoedStrongWaterWetSandRelPerm(Swi, Sorw, Swc, porosity, k).Krw(Sw);
    }

    /// <summary>
    /// This pair is the only one in the file marked Memoized. It is also the only carbonate pair
    /// whose model receives neither porosity nor permeability.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.SWW.Krow",
        Description = "Calculates oil relative permeability using Ibrahim-Koederitz correlation for strongly water-wet carbonate, [fraction].")]
    [Memoized]
    public static double KrowIKCarbStrongWaterWet(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc)
    {
        // The strongly water-wet carbonate model takes only Swi, Sorw and Swc. Unlike the strongly
        // water-wet sandstone variant, it needs no porosity or K, so the worksheet signature has
        // four arguments instead of six.
        return new IbrKoedStrongWaterWetCarbRelPerm(Swi, Sorw, Swc).Krow(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.SWW.Krw",
        Description = "Calculates water relative permeability using Ibrahim-Koederitz correlation for strongly water-wet carbonate, [fraction].")]
    [Memoized]
    public static double KrwIKCarbStrongWaterWet(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc)
    {
        // Shares the four-argument construction and the Memoized attribute with the Krow function
        // above. Keeping both signatures alike keeps the pair evaluating one model.
        return new IbrKoedStrongWaterWetCarbRelPerm(Swi, Sorw, Swc).Krw(Sw);
    }

    [ExcelUDF(
    UnicodeName = "PO.SCAL.IK.Sand.WW.Krow",
    Description = "Calculates oil relative permeability using Ibrahim-Koederitz correlation for water-wet sandstone, [fraction].")]
    public static double KrowIKSandWaterWet(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Water-wet sandstone uses the same five constructor arguments, in the same order, as
        // strongly water-wet sandstone. Only the model class chosen here separates the two
        // wettability variants.
        return new IbrKoedWaterWetSandRelPerm(Swi, Sorw, Swc, porosity, k).Krow(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Sand.WW.Krw",
        Description = "Calculates water relative permeability using Ibrahim-Koederitz correlation for water-wet sandstone, [fraction].")]
    public static double KrwIKSandWaterWet(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Evaluates Krw on a model built exactly as in the water-wet sandstone Krow function, so
        // the two functions describe the same model for equal arguments.
        return new IbrKoedWaterWetSandRelPerm(Swi, Sorw, Swc, porosity, k).Krw(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.WW.Krow",
        Description = "Calculates oil relative permeability using Ibrahim-Koederitz correlation for water-wet carbonate, [fraction].")]
    public static double KrowIKCarbWaterWet(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Unlike strongly water-wet carbonate, water-wet carbonate does take porosity and K. It
        // passes them in worksheet order as the last two constructor arguments, after Swi, Sorw
        // and Swc.
        return new IbrKoedWaterWetCarbRelPerm(Swi, Sorw, Swc, porosity, k).Krow(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.WW.Krw",
        Description = "Calculates water relative permeability using Ibrahim-Koederitz correlation for water-wet carbonate, [fraction].")]
    public static double KrwIKCarbWaterWet(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Returns the water curve of the water-wet carbonate model, built as in the Krow function
        // above, with Sw passed only to Krw.
        return new IbrKoedWaterWetCarbRelPerm(Swi, Sorw, Swc, porosity, k).Krw(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Sand.IW.Krow",
        Description = "Calculates oil relative permeability using Ibrahim-Koederitz correlation for intermediate-wet sandstone, [fraction].")]
    public static double KrowIKSandIW(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw)
    {
        // Intermediate-wet sandstone is built from Swi and Sorw alone. No Swc, porosity or
        // permeability reaches this model, so its result depends only on the two end-point
        // saturations and Sw.
        return new IbrKoedInterWetSandRelPerm(Swi, Sorw).Krow(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Sand.IW.Krw",
        Description = "Calculates water relative permeability using Ibrahim-Koederitz correlation for intermediate-wet sandstone, [fraction].")]
    public static double KrwIKSandIW(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw)
    {
        // Uses the same two-argument construction as the Krow function above and returns the water
        // curve at Sw.
        return new IbrKoedInterWetSandRelPerm(Swi, Sorw).Krw(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.IW.Krow",
        Description = "Calculates oil relative permeability using Ibrahim-Koederitz correlation for intermediate-wet carbonate, [fraction].")]
    public static double KrowIKCarbIW(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Unlike its sandstone counterpart, intermediate-wet carbonate takes the full set Swi,
        // Sorw, Swc, porosity, k. As a result, the sandstone and carbonate intermediate-wet
        // functions have three and six worksheet arguments respectively.
        return new IbrKoedInterWetCarbRelPerm(Swi, Sorw, Swc, porosity, k).Krow(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.IW.Krw",
        Description = "Calculates water relative permeability using Ibrahim-Koederitz correlation for intermediate-wet carbonate, [fraction].")]
    public static double KrwIKCarbIW(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Builds the same intermediate-wet carbonate model as the Krow function above and
        // evaluates its water curve at Sw.
        return new IbrKoedInterWetCarbRelPerm(Swi, Sorw, Swc, porosity, k).Krw(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Sand.OW.Krow",
        Description = "Calculates oil relative permeability using Ibrahim-Koederitz correlation for oil-wet sandstone, [fraction].")]
    public static double KrowIKSandOW(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw)
    {
        // Like intermediate-wet sandstone, oil-wet sandstone needs only Swi and Sorw; the two
        // differ only in the model class constructed.
        return new IbrKoedOilWetSandRelPerm(Swi, Sorw).Krow(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Sand.OW.Krw",
        Description = "Calculates water relative permeability using Ibrahim-Koederitz correlation for oil-wet sandstone, [fraction].")]
    public static double KrwIKSandOW(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw)
    {
        // The water-curve counterpart of the oil-wet sandstone Krow function, using the same
        // two-argument model.
        return new IbrKoedOilWetSandRelPerm(Swi, Sorw).Krw(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.OW.Krow",
        Description = "Calculates oil relative permeability using Ibrahim-Koederitz correlation for oil-wet carbonate, [fraction].")]
    public static double KrowIKCarbOW(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Oil-wet carbonate uses the five-argument construction shared with the water-wet and
        // intermediate-wet carbonate models. Sw is held back for the Krow call.
        return new IbrKoedOilWetCarbRelPerm(Swi, Sorw, Swc, porosity, k).Krow(Sw);
    }

    [ExcelUDF(
        UnicodeName = "PO.SCAL.IK.Carb.OW.Krw",
        Description = "Calculates water relative permeability using Ibrahim-Koederitz correlation for oil-wet carbonate, [fraction].")]
    public static double KrwIKCarbOW(
        [ExcelUDFParameter(UnicodeName = "Sw", Description = "Water saturation, [fraction].")] double Sw,
        [ExcelUDFParameter(UnicodeName = "Swi", Description = "Irreducible (minimal) water saturation, [fraction].")] double Swi,
        [ExcelUDFParameter(UnicodeName = "Sorw", Description = "Residual (minimal) oil saturation after water flooding, [fraction].")] double Sorw,
        [ExcelUDFParameter(UnicodeName = "Swc", Description = "Critical (connate) water saturation, [fraction].")] double Swc,
        [ExcelUDFParameter(UnicodeName = "porosity", Description = "Porosity, [fraction].")] double porosity,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double k)
    {
        // Returns the water curve of the oil-wet carbonate model, constructed exactly as in the
        // Krow function above. As with every function here, a new model object is created on each
        // call.
        return new IbrKoedOilWetCarbRelPerm(Swi, Sorw, Swc, porosity, k).Krw(Sw);
    }
}
