namespace Mimebex.Engineering.Thermodynamics.Flash
{
    public partial class FlashCalculator
    {
    }
}
