/*
 * Holds one separator stage's temperature, pressure, flash vapour fraction (stored as GOR) and
 * equilibrium.
 */
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Experiments;

public readonly record struct SeparatorStageResult(double T, double P, double GOR, PhaseEquilibrium Equilibrium);
