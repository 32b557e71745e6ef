/*
 * Publishes horizontal-well productivity index correlations as worksheet functions that forward
 * their inputs unchanged to SteadyState or PseudosteadyState and return STB/(psi.d). The radial
 * steady-state group describes the well by length, wellbore radius, drainage radius and thickness,
 * followed by permeability and liquid properties. The Economides group uses rectangular drainage
 * extents instead, and the Babu-Odeh group describes a box and adds skin. Each centered variant
 * drops the well-position inputs and assumes the mid-placement given in its description. The
 * wrappers hold no state of their own.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.IPR;

namespace Mimebex.PO.Module.Udf.Category.IPR;

public static class ProductivityIndexFunctions
{
    /// <summary>
    /// This is the only isotropic method: it takes a single K where the other steady-state methods
    /// take Kz and Kxy. To compare it with them on one reservoir, set Kz and Kxy both to K.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.HW.SS.PI.ByBorisov",
            Description = "Calculates steady state productivity index for horizontal well using Borisov method (isotropic reservoir), [STB/(psi.d)].")]
    public static double ProdIndexHorWellBorisov(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of the horizontal part of the well, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "Re", Description = "Drainage radius of the horizontal well, [ft].")] double Re,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "K", Description = "Permeability, [mD].")] double K,
        [ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul)
    {
        // Arguments go to SteadyState in declared order, with K in the place the anisotropic
        // methods give to Kz and Kxy.
        return SteadyState.ProductivityIndexByBorisov(L, Rw, Re, h, K, Bl, Ul);
    }
    
    
    /// <summary>
    /// GRJ, Joshi and Renard-Dupuy share the exact signature L, Rw, Re, h, Kz, Kxy, Bl, Ul and
    /// forward it in that order, so one cell range can drive all three. Kz comes before Kxy.
    /// Because both are doubles, a swapped pair still returns a number, but for a reservoir with
    /// the two permeabilities exchanged.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.HW.SS.PI.ByGRJ",
            Description = "Calculates steady state productivity index for horizontal well using Giger-Reiss-Jourdan method (anisotropic reservoir), [STB/(psi.d)].")]
    public static double ProdIndexHorWellGRJ(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of the horizontal part of the well, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "Re", Description = "Drainage radius of the horizontal well, [ft].")] double Re,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "Kz", Description = "Vertical permeability, [mD].")] double Kz,
        [ExcelUDFParameter(UnicodeName = "Kxy", Description = "Horizontal permeability, [mD].")] double Kxy,
        [ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul)
    {
        // Forwards all eight inputs in declared order, the same order used by the Joshi and
        // Renard-Dupuy calls.
        return SteadyState.ProductivityIndexByGRJ(L, Rw, Re, h, Kz, Kxy, Bl, Ul);
    }


    /// <summary>
    /// Re is the drainage radius of the horizontal well. It can come from PO.IPR.Re applied to a
    /// PO.IPR.HW.DrainArea result in acres.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.HW.SS.PI.ByJoshi",
            Description = "Calculates steady state productivity index for horizontal well using Joshi method (anisotropic reservoir), [STB/(psi.d)].")]
    public static double ProdIndexHorWellJoshi(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of the horizontal part of the well, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "Re", Description = "Drainage radius of the horizontal well, [ft].")] double Re,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "Kz", Description = "Vertical permeability, [mD].")] double Kz,
        [ExcelUDFParameter(UnicodeName = "Kxy", Description = "Horizontal permeability, [mD].")] double Kxy,
        [ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul)
    {
        return SteadyState.ProductivityIndexByJoshi(L, Rw, Re, h, Kz, Kxy, Bl, Ul);
    }
    
    
    /// <summary>
    /// Takes the same cells as the GRJ and Joshi functions, so the three correlations can be
    /// compared side by side for one well.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.HW.SS.PI.ByRenardDupuy",
            Description = "Calculates steady state productivity index for horizontal well using Renard-Dupuy method (anisotropic reservoir), [STB/(psi.d)].")]
    public static double ProdIndexHorWellRD(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of the horizontal part of the well, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "Re", Description = "Drainage radius of the horizontal well, [ft].")] double Re,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "Kz", Description = "Vertical permeability, [mD].")] double Kz,
        [ExcelUDFParameter(UnicodeName = "Kxy", Description = "Horizontal permeability, [mD].")] double Kxy,
        [ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul)
    {
        return SteadyState.ProductivityIndexByRD(L, Rw, Re, h, Kz, Kxy, Bl, Ul);
    }
    

    /// <summary>
    /// Pseudosteady-state Babu-Odeh model for a box of sizeX by sizeY by sizeZ, with the well
    /// parallel to X. Unlike the steady-state methods, it takes a skin S and three directional
    /// permeabilities, and x1, y0 and z0 place the heel. Worked from the parameter descriptions for
    /// a central well: sizeX 4000, L 2000, sizeY 2000 and sizeZ 100 give x1 = 0.5*(4000-2000) =
    /// 1000, y0 = 0.5*2000 = 1000 and z0 = 0.5*100 = 50.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.IPR.HW.PSS.PI.ByBabuOdeh",
        Description = "Calculates pseudosteady state productivity index for horizontal well using Babu-Odeh method for a box-shaped, anisotropic reservoir, with a well placed parallel to X(box length)-direction, [STB/(psi.d)].")]
    public static double ProdIndexHorWellBO(
        [ExcelUDFParameter(UnicodeName = "size_x", Description = "Length size of the reservoir drainage box. X-direction, parallel to the well, [ft].")] double sizeX,
        [ExcelUDFParameter(UnicodeName = "size_y", Description = "Width size of the reservoir drainage box. Y-direction, perpendicular to the well, [ft].")] double sizeY,
        [ExcelUDFParameter(UnicodeName = "size_z", Description = "Reservoir thickness. Z-direction, [ft].")] double sizeZ,
        [ExcelUDFParameter(UnicodeName = "Kx", Description = "Horizontal permeability in X-direction, [mD].")] double Kx,
        [ExcelUDFParameter(UnicodeName = "Ky", Description = "Horizontal permeability in Y-direction, [mD].")] double Ky,
        [ExcelUDFParameter(UnicodeName = "Kz", Description = "Vertical permeability, [mD].")] double Kz,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of the horizontal part of the well, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double S,
        [ExcelUDFParameter(UnicodeName = "x1", Description = "X location of the heel of the well. For the centrally placed well is equal to 0.5*(boxLength-wellLength), [ft].")] double x1,
        [ExcelUDFParameter(UnicodeName = "y0", Description = "Y location of the heel of the well. For the centrally placed well is equal to 0.5*boxWidth, [ft].")] double y0,
        [ExcelUDFParameter(UnicodeName = "z0", Description = "Z location of the heel of the well. For the centrally placed well is equal to 0.5*reservoirHeight, [ft].")] double z0)
    {
        // All fourteen arguments pass in declaration order. sizeZ fills the thickness role that h
        // plays in the steady-state functions, and the three heel coordinates go last.
        return PseudosteadyState.ProductivityIndexByBabuOdeh(sizeX, sizeY, sizeZ, Kx, Ky, Kz, L, Rw, Bl, Ul, S, x1, y0, z0);
    }

    
    /// <summary>
    /// Takes the first eleven inputs of ProdIndexHorWellBO without x1, y0 and z0, and its
    /// description places the well centrally. The full version, called with the central values its
    /// parameter descriptions give, can therefore be checked against this one.
    /// </summary>
    [ExcelUDF(
        UnicodeName = "PO.IPR.HW.PSS.PI.ByBabuOdeh.Centered",
        Description = "Calculates pseudosteady state productivity index for horizontal well using Babu-Odeh method for a box-shaped, anisotropic reservoir, with a well centrally placed parallel to X(box length)-direction, [STB/(psi.d)].")]
    public static double ProdIndexHorWellBO2(
        [ExcelUDFParameter(UnicodeName = "size_x", Description = "Length size of the reservoir drainage box. X-direction, parallel to the well, [ft].")] double sizeX,
        [ExcelUDFParameter(UnicodeName = "size_y", Description = "Width size of the reservoir drainage box. Y-direction, perpendicular to the well, [ft].")] double sizeY,
        [ExcelUDFParameter(UnicodeName = "size_z", Description = "Reservoir thickness. Z-direction, [ft].")] double sizeZ,
        [ExcelUDFParameter(UnicodeName = "Kx", Description = "Horizontal permeability in X-direction, [mD].")] double Kx,
        [ExcelUDFParameter(UnicodeName = "Ky", Description = "Horizontal permeability in Y-direction, [mD].")] double Ky,
        [ExcelUDFParameter(UnicodeName = "Kz", Description = "Vertical permeability, [mD].")] double Kz,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of the horizontal part of the well, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
        [ExcelUDFParameter(UnicodeName = "S", Description = "Skin factor, [dimensionless].")] double S)
    {
        // Forwards the eleven shared inputs in the same order as the positioned version.
        return PseudosteadyState.ProductivityIndexByBabuOdehCentered(sizeX, sizeY, sizeZ, Kx, Ky, Kz, L, Rw, Bl, Ul, S);
    }
    
    
    /// <summary>
    /// Rectangular steady-state model. Drainage is given by Xe along the well and Ye across it
    /// instead of a radius Re, and Zw is measured up from the reservoir bottom, so a position
    /// inside the reservoir lies between 0 and h.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.HW.SS.PI.ByEconomides",
            Description = "Calculates steady state productivity index for horizontal well using Economides-Brand-Frick model (anisotropic reservoir, rectangular drainage), [STB/(psi.d)]. Economides et al. (1994) correlation.")]
    public static double ProdIndexHorWellEconomides(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of horizontal section, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "Xe", Description = "Drainage extent in x-direction (along well), [ft].")] double Xe,
        [ExcelUDFParameter(UnicodeName = "Ye", Description = "Drainage extent in y-direction (perpendicular), [ft].")] double Ye,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "Kx", Description = "Permeability in x-direction, [mD].")] double Kx,
        [ExcelUDFParameter(UnicodeName = "Ky", Description = "Permeability in y-direction, [mD].")] double Ky,
        [ExcelUDFParameter(UnicodeName = "Kz", Description = "Permeability in z-direction (vertical), [mD].")] double Kz,
        [ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul,
        [ExcelUDFParameter(UnicodeName = "Zw", Description = "Well vertical position from reservoir bottom, [ft].")] double Zw)
    {
        // Zw is the last argument both here and in the library call, after the liquid properties.
        return SteadyState.ProductivityIndexByEconomides(L, Rw, Xe, Ye, h, Kx, Ky, Kz, Bl, Ul, Zw);
    }

    /// <summary>
    /// Drops Zw and, as its description states, places the well at mid-thickness. For h = 80 ft
    /// that is Zw = 40, so calling the full version with Zw 40 describes the same well.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.HW.SS.PI.ByEconomides.Centered",
            Description = "Calculates steady state productivity index for horizontal well using Economides model for centered well (Zw = h/2), [STB/(psi.d)]. Economides et al. (1994) correlation.")]
    public static double ProdIndexHorWellEconomidesCentered(
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of horizontal section, [ft].")] double L,
        [ExcelUDFParameter(UnicodeName = "Rw", Description = "Wellbore radius, [ft].")] double Rw,
        [ExcelUDFParameter(UnicodeName = "Xe", Description = "Drainage extent in x-direction (along well), [ft].")] double Xe,
        [ExcelUDFParameter(UnicodeName = "Ye", Description = "Drainage extent in y-direction (perpendicular), [ft].")] double Ye,
        [ExcelUDFParameter(UnicodeName = "h", Description = "Reservoir thickness, [ft].")] double h,
        [ExcelUDFParameter(UnicodeName = "Kx", Description = "Permeability in x-direction, [mD].")] double Kx,
        [ExcelUDFParameter(UnicodeName = "Ky", Description = "Permeability in y-direction, [mD].")] double Ky,
        [ExcelUDFParameter(UnicodeName = "Kz", Description = "Permeability in z-direction (vertical), [mD].")] double Kz,
        [ExcelUDFParameter(UnicodeName = "Bl", Description = "Liquid formation volume factor, [bbl/STB].")] double Bl,
        [ExcelUDFParameter(UnicodeName = "Ul", Description = "Liquid viscosity, [cP].")] double Ul)
    {
        // Forwards the ten inputs shared with ProdIndexHorWellEconomides in the same order,
        // without the trailing Zw.
        return SteadyState.ProductivityIndexByEconomidesCentered(L, Rw, Xe, Ye, h, Kx, Ky, Kz, Bl, Ul);
    }

    /// <summary>
    /// The argument order here is Xe, Ye, L, not the L-first order of the productivity index
    /// functions. Its description says the table is interpolated in L/Xe and ln(Ye/Xe). For
    /// example, Xe 4000, Ye 2000 and L 2000 give L/Xe = 0.5 and ln(0.5) ≈ -0.693. A Ye smaller than
    /// Xe gives a negative second coordinate, and Ye equal to Xe gives 0.
    /// </summary>
    [ExcelUDF(
            UnicodeName = "PO.IPR.HW.SS.Ch.ByEconomides",
            Description = "Looks up the horizontal shape factor C_H of Economides et al. (1996) for one horizontal well parallel to x_e, interpolated in L/x_e and ln(y_e/x_e) (Reservoir Stimulation Table 1-2), [dimensionless].")]
    public static double EconomidesShapeFactor(
        [ExcelUDFParameter(UnicodeName = "Xe", Description = "Drainage extent in x-direction (along well), [ft].")] double Xe,
        [ExcelUDFParameter(UnicodeName = "Ye", Description = "Drainage extent in y-direction (perpendicular), [ft].")] double Ye,
        [ExcelUDFParameter(UnicodeName = "L", Description = "Length of horizontal section, [ft].")] double L)
    {
        return SteadyState.EconomidesShapeFactor(Xe, Ye, L);
    }
}
