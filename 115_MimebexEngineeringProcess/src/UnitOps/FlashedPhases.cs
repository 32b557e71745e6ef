using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Turns flash products into component molar flows and closes component balances.
/// </summary>
internal static class FlashedPhases
{
  /// <summary>
  /// Phase moles summed over a producer's phases, component by component, with
  /// the count checked against the feed.
  /// </summary>
  internal static double[] MolarFlows(
    IReadOnlyList<EquilibriumPhase> phases, double feedMoles, int components)
  {
    var moles = new double[components];
    foreach (EquilibriumPhase phase in phases)
    {
      ReadOnlySpan<double> fractions = phase.State.Mixture.MoleFractions;
      if (fractions.Length != components)
        throw new ArgumentException(
          $"A phase has {fractions.Length} components and the feed has {components}.", nameof(phases));
      for (int component = 0; component < components; component++)
        moles[component] += feedMoles * phase.Fraction * fractions[component];
    }
    return moles;
  }

  /// <summary>The phase-fraction-weighted enthalpy of a balanced mixture.</summary>
  internal static double Enthalpy(IReadOnlyList<EquilibriumPhase> phases)
  {
    double fractions = 0.0, weighted = 0.0;
    foreach (EquilibriumPhase phase in phases)
    {
      fractions += phase.Fraction;
      weighted += phase.Fraction * phase.Enthalpy;
    }
    // Dividing by the summed fractions tolerates fractions that do not add to exactly one. An
    // empty list gives NaN.
    return weighted / fractions;
  }

  /// <summary>
  /// Adds each component's balance residual to the port carrying the most moles, clears
  /// roundoff-sized negatives and throws when a component would still go negative.
  /// </summary>
  internal static void CloseFlows(
    string unit, IReadOnlyList<string> ports, IReadOnlyList<double[]> present, double[] feed)
  {
    // The host is the port with the largest total, and on ties the earliest one. The present list
    // must not be empty.
    int host = 0;
    double most = double.NegativeInfinity;
    for (int index = 0; index < present.Count; index++)
    {
      double amount = 0.0;
      foreach (double value in present[index])
        amount += value;
      if (amount > most)
      {
        most = amount;
        host = index;
      }
    }
    // This aliases the caller's array, so the balance is closed in place.
    double[] moles = present[host];
    string hostPort = ports[host];
    for (int component = 0; component < feed.Length; component++)
    {
      // The sum includes the host's current value, so the difference is the full residual for this
      // component.
      double others = 0.0;
      foreach (double[] phase in present)
        others += phase[component];
      double absorbed = feed[component] - others;
      moles[component] += absorbed;
      // Negatives smaller than 1e-14 of the feed (at least 1e-14) count as roundoff. For example,
      // a feed of 2 clears values above -2e-14.
      if (moles[component] < 0.0 &&
        moles[component] > -1e-14 * Math.Max(1.0, Math.Abs(feed[component])))
        moles[component] = 0.0;
      if (moles[component] < 0.0)
        throw new UnitOperationException(
          unit, hostPort,
          $"{unit} component balance on port '{hostPort}' drove component {component} negative ({moles[component]:G6} mol/s).");
    }
  }
}
