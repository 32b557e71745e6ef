using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.CapillaryPressure;

/// <summary>
/// The Leverett J-Function converts Capillary Pressure (Psi) into a dimensionless 
/// J-Function based on rock properties and fluid interfacial tension.
/// </summary>
public class LeverettJFunction
{
    /// <summary>
    /// Conversion factor from dyne/cm^2 to psi
    /// </summary>
    private const double DynePerSquareCmToPsi = 1.45038E-5;

    /// <summary>
    /// Conversion factor from millidarcy to cm^2
    /// </summary>
    private const double MD_TO_CM2 = 9.869e-12;

    /// <value>mD</value>
    private double K { get; }
    /// <value>Fractional</value>
    private double Phi { get; }
    /// <value>dyne/cm</value>
    private double Sigma { get; }
    private double CosTheta { get; }

    /// <param name="K">Absolute Permeability (mDarcies)</param>
    /// <param name="Phi">Porosity</param>
    /// <param name="Sigma">Interfacial Tension (dyne/cm)</param>
    /// <param name="CosTheta">Cosine of wetting angle (defaults to 1.0 for water-oil in sand)</param>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    public LeverettJFunction(
        double K, 
        double Phi, 
        double Sigma, 
        double CosTheta = 1.0)
    {
        CapillaryPressureBounds.Permeability.Validate(K, nameof(K));
        PorosityBounds.Any.Validate(Phi, nameof(Phi));
        CapillaryPressureBounds.InterfacialTension.Validate(Sigma, nameof(Sigma));
        CapillaryPressureBounds.CosTheta.Validate(CosTheta, nameof(CosTheta));

        if (CosTheta == 0)
            throw new ArgumentOutOfRangeException(nameof(CosTheta), CosTheta, "Contact angle cosine must not be zero; J divides by σ cos θ");

        // J takes the square root of k / Phi and Pc the square root of Phi / k, so Phi must be
        // strictly positive.
        if (Phi <= 0)
            throw new ArgumentOutOfRangeException(nameof(Phi), Phi, "Porosity must be positive");
        
        // Values are stored in the caller's units; the conversion to cm² and dyne/cm² happens on
        // each call.
        this.K = K;
        this.Phi = Phi;
        this.Sigma = Sigma;
        this.CosTheta = CosTheta;   
    }

    /// <summary>
    /// Calculates the dimensionless J-Function from a Capillary Pressure (Pc) value.
    /// </summary>
    /// <param name="Pc">Capillary Pressure (psi)</param>
    /// <returns>Dimensionless J-Function</returns>
    public double J(double Pc)
    {
        // Convert input Pc to dyne/cm2
        double pcDyneCm2 = Pc / DynePerSquareCmToPsi;

        // Convert Permeability (mD) to cm2 for dimensional consistency with dyne/cm.
        double kCm2 = K * MD_TO_CM2;

        // J = (Pc / (Sigma * cos(Theta))) * sqrt(k / phi)
        return (pcDyneCm2 / (Sigma * CosTheta)) * Math.Sqrt(kCm2 / Phi);
    }

    /// <summary>
    /// Calculates Capillary Pressure (Pc) in psi from a dimensionless J-Function.
    /// </summary>
    /// <param name="J">Dimensionless J-Function</param>
    /// <returns>Capillary Pressure (psi)</returns>
    public double Pc(double J)
    {
        // This is the inverse of J. With K 100 mD, Phi 0.2, Sigma 25 dyne/cm and CosTheta 1, k is
        // 9.869e-10 cm² and sqrt(k / Phi) is about 7.02e-5 cm, so 1 psi (68,948 dyne/cm²) gives J
        // of about 0.194, and Pc(0.194) returns about 1 psi.
        double kCm2 = K * MD_TO_CM2;

        // Pc_dyne = J * Sigma * cos(theta) * sqrt(phi / k)
        double pcDyneCm2 = J * Sigma * CosTheta * Math.Sqrt(Phi / kCm2);

        // Convert dyne/cm2 back to psi
        return pcDyneCm2 * DynePerSquareCmToPsi;
    }

    /// <summary>
    /// Returns the characteristic length scale sqrt(K / Phi) derived from rock properties.
    /// </summary>
    public double CharacteristicLength() => Math.Sqrt(K / Phi);
}
