using Mimebex.Engineering.DCA.Fitting.Abstractions;

namespace Mimebex.Engineering.DCA.Fitting.Optimizers;

/// <summary>
/// Differential Evolution optimizer - a robust global optimization algorithm.
/// Uses population-based search with mutation and crossover operations.
/// </summary>
public class DifferentialEvolutionOptimizer : IOptimizer
{
 private readonly Random _random;

 /// <summary>
 /// Gets or sets the population size.
 /// </summary>
 public int PopulationSize { get; set; } = 50;

 /// <summary>
 /// Gets or sets the maximum number of generations.
 /// </summary>
 public int MaxGenerations { get; set; } = 500;

 /// <summary>
 /// Gets or sets the mutation factor (F).
 /// </summary>
 public double MutationFactor { get; set; } = 0.8;

 /// <summary>
 /// Gets or sets the crossover probability (CR).
 /// </summary>
 public double CrossoverProbability { get; set; } = 0.9;

 /// <summary>
 /// Gets or sets the tolerance for convergence.
 /// </summary>
 public double Tolerance { get; set; } = 1e-8;

 /// <summary>
 /// Gets or sets the stagnation limit (generations without improvement).
 /// </summary>
 public int StagnationLimit { get; set; } = 50;

 /// <summary>
 /// Initializes a new instance of the <see cref="DifferentialEvolutionOptimizer"/> class.
 /// </summary>
 /// <param name="seed">Random number generator seed.</param>
 public DifferentialEvolutionOptimizer(int? seed = null)
 {
  // A fixed seed makes runs reproducible. Without one, each run draws a different population.
  _random = seed.HasValue ? new Random(seed.Value) : new Random();
 }

 /// <inheritdoc />
 public double[] Minimize(Func<double[], double> objective, double[] initial, double[] lower, double[] upper)
 {
  int dim = initial.Length;

  // Initialize population
  double[][] population = new double[PopulationSize][];
  double[] fitness = new double[PopulationSize];

  // First individual is the initial guess
  population[0] = (double[])initial.Clone();
  fitness[0] = objective(population[0]);

  // Generate random individuals
  for (int i = 1; i < PopulationSize; i++)
  {
   population[i] = new double[dim];
   for (int j = 0; j < dim; j++)
   {
    population[i][j] = lower[j] + _random.NextDouble() * (upper[j] - lower[j]);
   }
   fitness[i] = objective(population[i]);
  }

  // Find best individual
  int bestIndex = 0;
  double bestFitness = fitness[0];
  for (int i = 1; i < PopulationSize; i++)
  {
   if (fitness[i] < bestFitness)
   {
    bestFitness = fitness[i];
    bestIndex = i;
   }
  }

  // Evolution loop
  double prevBestFitness = bestFitness;
  int stagnationCount = 0;

  for (int gen = 0; gen < MaxGenerations; gen++)
  {
   // Create new population
   for (int i = 0; i < PopulationSize; i++)
   {
    // Select three distinct random individuals (different from i)
    int r1, r2, r3;
    // PopulationSize must be at least 4, or no third distinct index exists and this loop never
    // ends.
    do { r1 = _random.Next(PopulationSize); } while (r1 == i);
    do { r2 = _random.Next(PopulationSize); } while (r2 == i || r2 == r1);
    do { r3 = _random.Next(PopulationSize); } while (r3 == i || r3 == r1 || r3 == r2);

    // Mutation
    double[] mutant = new double[dim];
    for (int j = 0; j < dim; j++)
    {
     // The mutant is r1 + F * (r2 - r3), clamped into bounds. Example: F = 0.8 with r2 - r3 = 0.5
     // shifts r1 by 0.4.
     mutant[j] = population[r1][j] + MutationFactor * (population[r2][j] - population[r3][j]);
     // Bound handling
     mutant[j] = Math.Max(lower[j], Math.Min(upper[j], mutant[j]));
    }

    // Crossover
    double[] trial = new double[dim];
    // Forcing index jRand from the mutant guarantees the trial differs from its parent in at least
    // one parameter.
    int jRand = _random.Next(dim);

    for (int j = 0; j < dim; j++)
    {
     if (_random.NextDouble() < CrossoverProbability || j == jRand)
     {
      trial[j] = mutant[j];
     }
     else
     {
      trial[j] = population[i][j];
     }
    }

    // Selection
    double trialFitness = objective(trial);

    // Accepting equal fitness lets the population drift across flat regions. Replacement is in
    // place, so later individuals in the same generation may use updated members.
    if (trialFitness <= fitness[i])
    {
     population[i] = trial;
     fitness[i] = trialFitness;

     if (trialFitness < bestFitness)
     {
      bestFitness = trialFitness;
      bestIndex = i;
     }
    }
   }

   // Check convergence
   if (Math.Abs(bestFitness - prevBestFitness) < Tolerance)
   {
    stagnationCount++;
    if (stagnationCount >= StagnationLimit)
     break;
   }
   else
   {
    stagnationCount = 0;
    prevBestFitness = bestFitness;
   }
  }

  // The result is copied so the caller cannot alias the population array.
  return (double[])population[bestIndex].Clone();
 }
}
