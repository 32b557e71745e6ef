/*
 * Wraps one equilibrium phase; its properties read through to the State and its Mixture on each
 * access.
 */
namespace Mimebex.Engineering.Thermodynamics.Models
{
    public sealed record EquilibriumPhase(State State, double Fraction, PhaseKind Kind)
    {
        public double MolecularWeight => State.Mixture.MolecularWeight;
        public double Density => State.Density;
        public double Enthalpy => State.Enthalpy;
        public double Entropy => State.Entropy;
    }
}
