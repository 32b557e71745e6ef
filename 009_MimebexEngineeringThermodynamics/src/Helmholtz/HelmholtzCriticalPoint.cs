/*
 * Locates a mixture critical point for a fixed composition by driving two quantities to zero: the
 * first eigenvalue of a scaled composition Hessian of chemical potentials, and that eigenvalue's
 * derivative along its own eigenvector. Temperature runs a damped Newton solve in log temperature
 * and log inverse volume, and each residual evaluation goes through Objective. Objective builds
 * Hessians from ResidualChemicalPotential, which calls the model's Evaluate and
 * CompositionDerivatives. All of these share the fixed composition and the list of active indices
 * set at construction.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using Mimebex.Engineering.Thermodynamics.Models;
using System.Linq;

namespace Mimebex.Engineering.Thermodynamics.Helmholtz
{
    internal sealed class HelmholtzCriticalPoint
    {
        private IResidualHelmholtzModel _model;
        private Component[] _components;
        private double[] _composition;
        /// <summary>
        /// Indices of components with a strictly positive amount. Hessian rows and columns and
        /// eigenvector entries are numbered in this reduced space, so entry i maps to component
        /// _active[i].
        /// </summary>
        private readonly int[] _active;

        public HelmholtzCriticalPoint(IResidualHelmholtzModel model, Component[] components, double[] z)
        {
            _model = model;
            _components = components;
            _composition = z;
            _active = Enumerable.Range(0, _composition.Length).Where(i => _composition[i] > 0).ToArray();
        }

        internal double Temperature()
        {
            // Initial temperature guess is the mole-weighted sum of component critical
            // temperatures. It also sets the 0.3x to 3x acceptance window below.
            double temperature = Enumerable.Sum(Enumerable.Select(_components, (Component c, int i) => c.Tc * _composition[i]));
            double inverseVolume = _model.ReducingDensity(_composition);
            // Nine starting points, temperature factors outer and volume factors inner, are tried
            // in order. The first converged point that passes the acceptance checks is returned.
            foreach (double temperatureFactor in new double[3] { 1.0, 1.3, 1.7 })
            {
                foreach (double volumeFactor in new double[3] { 1.0, 0.6, 1.6 })
                {
                    double logTemperature = Math.Log(temperature * temperatureFactor);
                    double logInverseVolume = Math.Log(inverseVolume * volumeFactor);
                    for (int iteration = 0; iteration < 35; iteration++)
                    {
                        (double curvature, double coupling) = Objective(logTemperature, logInverseVolume);
                        // The max-norm of the two residuals. A NaN from Objective, which happens
                        // for a non-finite Hessian, abandons this start.
                        double magnitude = Math.Max(Math.Abs(curvature), Math.Abs(coupling));
                        if (!double.IsFinite(magnitude))
                        {
                            break;
                        }

                        if (magnitude < 2E-06)
                        {
                            double criticalTemperature = Math.Exp(logTemperature);
                            double criticalInverseVolume = Math.Exp(logInverseVolume);
                            ResidualHelmholtz residual = _model.Evaluate(criticalTemperature, criticalInverseVolume, _composition);
                            // Rejects a converged point unless 1 + RhoAlphaRho is positive and the
                            // temperature lies strictly within 0.3x to 3x the initial guess. A
                            // rejected point moves on to the next start.
                            if (!(1.0 + residual.RhoAlphaRho > 0.0) || !(criticalTemperature > 0.3 * temperature) || !(criticalTemperature < 3.0 * temperature))
                            {
                                break;
                            }

                            return criticalTemperature;
                        }

                        (double, double) shiftedTemperature = Objective(logTemperature + 1E-3, logInverseVolume);
                        double curvatureTemperature = shiftedTemperature.Item1;
                        double couplingTemperature = shiftedTemperature.Item2;
                        (double, double) shiftedVolume = Objective(logTemperature, logInverseVolume + 1E-3);
                        double curvatureVolume = shiftedVolume.Item1;
                        double couplingVolume = shiftedVolume.Item2;
                        double dCurvatureDLogTemperature = (curvatureTemperature - curvature) / 1E-3;
                        double dCouplingDLogTemperature = (couplingTemperature - coupling) / 1E-3;
                        double dCurvatureDLogInverseVolume = (curvatureVolume - curvature) / 1E-3;
                        double dCouplingDLogInverseVolume = (couplingVolume - coupling) / 1E-3;
                        // Singular or non-finite Jacobians end this start instead of producing an
                        // unbounded step.
                        double determinant = dCurvatureDLogTemperature * dCouplingDLogInverseVolume - dCurvatureDLogInverseVolume * dCouplingDLogTemperature;
                        if (!double.IsFinite(determinant) || Math.Abs(determinant) < 1E-12)
                        {
                            break;
                        }

                        // Cramer's rule for J·step = -residual, where J is [[dCurvature/dlnT,
                        // dCurvature/dlnV], [dCoupling/dlnT, dCoupling/dlnV]].
                        double stepTemperature = (-curvature * dCouplingDLogInverseVolume + coupling * dCurvatureDLogInverseVolume) / determinant;
                        double stepVolume = (0.0 - coupling * dCurvatureDLogTemperature + curvature * dCouplingDLogTemperature) / determinant;
                        // Caps the largest log step at 0.3. For example, a raw step of 0.9 gives
                        // scale 3, so the first trial uses one third of the Newton step.
                        double scale = Math.Max(1.0, Math.Max(Math.Abs(stepTemperature), Math.Abs(stepVolume)) / 0.3);
                        bool updated = false;
                        // Backtracking halves the fraction down to 1e-4, about 14 trials starting
                        // from a full step. The first trial that lowers the residual max-norm is
                        // accepted.
                        for (double step = 1.0 / scale; step >= 0.0001; step *= 0.5)
                        {
                            (double, double) trial = Objective(logTemperature + step * stepTemperature, logInverseVolume + step * stepVolume);
                            double nextCurvature = trial.Item1;
                            double nextCoupling = trial.Item2;
                            if (Math.Max(Math.Abs(nextCurvature), Math.Abs(nextCoupling)) < magnitude)
                            {
                                logTemperature += step * stepTemperature;
                                logInverseVolume += step * stepVolume;
                                updated = true;
                                break;
                            }
                        }

                        if (!updated)
                        {
                            break;
                        }
                    }
                }
            }

            // NaN signals that no start converged to an acceptable point.
            return double.NaN;
        }

        /// <summary>
        /// Curvature is the first eigenvalue of the scaled Hessian. Coupling is vᵀ(dH/ds)v, the
        /// derivative of that eigenvalue when the mole amounts move by s along the eigenvector's
        /// direction in mole space.
        /// </summary>
        private (double Curvature, double Coupling) Objective(double logTemperature, double logInverseVolume)
        {
            double temperature = Math.Exp(logTemperature);
            double inverseVolume = Math.Exp(logInverseVolume);
            Matrix<double> hessian = Hessian(temperature, inverseVolume, _composition);
            if (Enumerable.Any(hessian.Enumerate(), (double value) => !double.IsFinite(value)))
            {
                return (double.NaN, double.NaN);
            }

            // Math.NET orders symmetric eigenvalues ascending, so column 0 pairs with
            // EigenValues[0], the smallest eigenvalue.
            var decomposition = hessian.Evd(MathNet.Numerics.LinearAlgebra.Symmetricity.Symmetric);
            Vector<double> vector = decomposition.EigenVectors.Column(0);
            int largest = Enumerable.MaxBy(Enumerable.Range(0, vector.Count), (Func<int, double>)((int i) => Math.Abs(vector[i])));
            // Flipping v also flips the perturbation direction and so the sign of coupling. Fixing
            // the largest entry positive keeps coupling's sign consistent between calls and keeps
            // the Newton solve coherent.
            if (vector[largest] < 0.0)
            {
                vector = -vector;
            }

            double[] direction = new double[_composition.Length];
            double step = 0.001;
            for (int i = 0; i < _active.Length; i++)
            {
                int component = _active[i];
                // Undoes the sqrt(z) scaling to turn the eigenvector into a change in mole
                // amounts.
                direction[component] = Math.Sqrt(_composition[component]) * vector[i];
                if (direction[component] != 0.0)
                {
                    // Limits each active component's change to 10% of its amount, so the perturbed
                    // amounts stay positive. The Hessian divides by them and builds relative steps
                    // from them.
                    step = Math.Min(step, 0.1 * _composition[component] / Math.Abs(direction[component]));
                }
            }

            double[] plus = Enumerable.ToArray(Enumerable.Select(_composition, (double value, int i) => value + step * direction[i]));
            double[] minus = Enumerable.ToArray(Enumerable.Select(_composition, (double value, int i) => value - step * direction[i]));
            // A central difference of the Hessian along the direction. The scaling inside Hessian
            // still uses the unperturbed _composition.
            Matrix<double> matrix = (Hessian(temperature, inverseVolume, plus) - Hessian(temperature, inverseVolume, minus)) / (2.0 * step);
            double curvature = decomposition.EigenValues[0].Real;
            double coupling = vector.DotProduct(matrix * vector);
            return (curvature, coupling);
        }

        /// <summary>
        /// Builds the symmetric matrix sqrt(z_i z_j)·∂μ_i/∂n_j over active components only. The
        /// derivative of the residual part is taken by central differences with a relative step of
        /// 1e-4 on each column's amount.
        /// </summary>
        private Matrix<double> Hessian(double t, double inverseVolume, double[] moles)
        {
            int length = _active.Length;
            Matrix<double> matrix = Matrix<double>.Build.Dense(length, length);
            for (int i = 0; i < length; i++)
            {
                int column = _active[i];
                double delta = 0.0001 * moles[column];
                double[] plus = (double[])moles.Clone();
                double[] minus = (double[])moles.Clone();
                plus[column] += delta;
                minus[column] -= delta;
                double[] potentialPlus = ResidualChemicalPotential(t, inverseVolume, plus);
                double[] potentialMinus = ResidualChemicalPotential(t, inverseVolume, minus);
                for (int j = 0; j < length; j++)
                {
                    int row = _active[j];
                    // The ideal-mixture contribution enters as 1/n on the diagonal only.
                    double ideal = ((j == i) ? (1.0 / moles[row]) : 0.0);
                    matrix[j, i] = Math.Sqrt(_composition[row] * _composition[column]) * (ideal + (potentialPlus[row] - potentialMinus[row]) / (2.0 * delta));
                }
            }

            // Averaging with the transpose removes finite-difference asymmetry, which the
            // symmetric eigendecomposition requires.
            return (matrix + matrix.Transpose()) / 2.0;
        }

        /// <summary>
        /// Returns, for every component including inactive ones, the residual chemical potential
        /// term α + ρα_ρ + ∂α/∂x_i − Σ x_k ∂α/∂x_k at the given temperature.
        /// </summary>
        private double[] ResidualChemicalPotential(double t, double inverseVolume, double[] moles)
        {
            double total = Enumerable.Sum(moles);
            double[] fractions = Enumerable.ToArray(Enumerable.Select(moles, (double v) => v / total));
            // Volume is held fixed, so density scales with the total amount: doubling every amount
            // doubles the density passed to the model.
            double density = total * inverseVolume;
            ResidualHelmholtz residualHelmholtz = _model.Evaluate(t, density, fractions);
            double[] gradient = new double[fractions.Length];
            _model.CompositionDerivatives(t, density, fractions, gradient);
            double common = residualHelmholtz.Alpha + residualHelmholtz.RhoAlphaRho - Enumerable.Sum(Enumerable.Select(fractions, (double v, int i) => v * gradient[i]));
            return Enumerable.ToArray(Enumerable.Select(gradient, (double v) => v + common));
        }
    }
}
