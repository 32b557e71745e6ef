/*
 * A pressure gradient stored in Pa/m, built from psi/ft and read back in psi/ft through the unit
 * converter.
 */
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Measures;

namespace Mimebex.PipeFlow.Measures
{
    public class PressureGradient : MeasureBase
    {
        public double PsiPerFt { get => To("psi/ft"); }

        private PressureGradient(double value)
            : base(value, "Pa/m")
        { }

        public static PressureGradient FromPsiPerFt(double value) =>
            new PressureGradient(UnitConverter.ConvertFromTo(value, "psi/ft", "Pa/m"));
    }
}
