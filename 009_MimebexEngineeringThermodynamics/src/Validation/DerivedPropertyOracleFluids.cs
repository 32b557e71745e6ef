/*
 * Supplies fixed constants for six components, reached by name through Get, so tests driven by
 * oracle rows can turn each row's component names into inputs.
 */
using System;

namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>
/// Pinned component constants for the derived-property parity tests, looked up by component name.
/// </summary>
public static class DerivedPropertyOracleFluids
{
   /// <summary>
   /// Names must match exactly, including case and spacing. Any other name, such as "Methane" or
   /// "n-pentane", throws ArgumentOutOfRangeException instead of returning null.
   /// </summary>
   public static PinnedComponent Get(string name) => name switch {
      "methane"      => Methane,
      "ethane"       => Ethane,
      "propane"      => Propane,
      "n-butane"     => NButane,
      "n-decane"     => NDecane,
      "carbon dioxide" => CarbonDioxide,
      _ => throw new ArgumentOutOfRangeException(nameof(name), name, "Not a pinned oracle component.")
   };

   /// <summary>
   /// Arguments are positional, so their order must match PinnedComponent's constructor; swapping
   /// two numbers changes the inputs without any compile error.
   /// </summary>
   public static readonly PinnedComponent Methane = new(
      "methane",
      190.56, 4.599e6, 0.011, 0.01604,
      19.25, 0.05213, 1.197e-5, -1.132e-8, 0.0,
      5.172806182685574e-07);

   public static readonly PinnedComponent Ethane = new(
      "ethane",
      305.32, 4.872e6, 0.099, 0.03007,
      5.409, 0.1781, -6.938e-5, 8.713e-9, 0.0,
      2.542040472431645e-06);

   public static readonly PinnedComponent Propane = new(
      "propane",
      369.83, 4.248e6, 0.152, 0.0441,
      -4.224, 0.3063, -1.586e-4, 3.215e-8, 0.0,
      5.003744709791062e-06);

   public static readonly PinnedComponent NButane = new(
      "n-butane",
      425.12, 3.796e6, 0.2, 0.05812,
      -1.39, 0.3847, -1.846e-4, 2.895e-8, 0.0,
      8.151954289495694e-06);

   public static readonly PinnedComponent NDecane = new(
      "n-decane",
      617.7, 2.11e6, 0.492, 0.14229,
      -7.913, 0.9609, -5.288e-4, 1.131e-7, 0.0,
      4.8585468561125334e-05);

   public static readonly PinnedComponent CarbonDioxide = new(
      "carbon dioxide",
      304.21, 7.383e6, 0.224, 0.04401,
      19.8, 0.07344, -5.602e-5, 1.715e-8, 0.0,
      3.3148207560274535e-06);
}
