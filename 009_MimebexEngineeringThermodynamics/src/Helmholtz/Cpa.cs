/*
 * Computes the residual Helmholtz energy of a mixture as a cubic SRK term plus a Wertheim
 * association term, with its density, temperature and composition derivatives. The constructor
 * resolves pure parameters, binary interaction matrices, association sites and donor-acceptor
 * bonds once, from an embedded JSON data set. Each evaluation then sums Physical and Association.
 * Physical reads a(T), its temperature derivatives and b from a per-thread cache filled by
 * Prepare. Association builds the bond-strength matrices, takes site fractions from a per-thread
 * cache or solves them in SiteFractions, and uses SolveHessian for the implicit response. Every
 * per-thread cache is keyed by an instance number, and the scratch buffers are borrowed through
 * Take and released in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Mimebex.Engineering.Thermodynamics.Electrolyte;
using Mimebex.Engineering.Thermodynamics.Models;

using static System.Math;

namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>SRK-CPA: Soave-Redlich-Kwong with a Wertheim association term.</summary>
/// <remarks>
/// The physical part is SRK with a(T,x) = sum x_i x_j sqrt(a_i a_j) (1 - l_ij - k1_ij T), where l_ij is the
/// composition-weighted asymmetric kij, and b = sum x_i b_i; a_i follows a Mathias-Copeman alpha at or below
/// the critical temperature and the Soave form above it. The association part solves the Wertheim site
/// fractions by damped substitution followed by Newton steps, with the simplified radial distribution
/// function 1 / (1 - 1.9 eta). Pure parameters come from the embedded data set, from the ion table, or from
/// the critical constants and acentric factor.
/// </remarks>
public sealed class Cpa : IResidualHelmholtzModel
{
   /// <summary>
   /// Each component is resolved in input order: the ion table first, then associating entries,
   /// then fitted entries, then critical constants with the acentric factor. Every per-component
   /// array follows the input order, so compositions passed later must use the same order.
   /// </summary>
   public Cpa(IReadOnlyList<Component> components)
   {
      ArgumentNullException.ThrowIfNull(components);

      var data = Data.Value;
      var count = components.Count;
      var names = new string[count];

      _names = names;
      _a0 = new double[count];
      _b = new double[count];
      _c1 = new double[count];
      _alpha = new (double, double, double)[count];
      _tc = new double[count];

      var sites = new List<Site>();

      for(var i = 0; i < count; ++i)
      {
         var component = components[i];
         // Data-set lookups use the register's name when the component is found there; otherwise
         // the given name is kept.
         names[i] = ComponentDatabase.TryGet(component.Name, out var year) ? year.Name : component.Name;

         // Only earlier slots are searched, so the second occurrence of a resolved name throws;
         // the comparison is case-sensitive.
         if(Array.IndexOf(names, names[i], 0, i) >= 0)
            throw new ArgumentException($"{names[i]} appears twice; SRK-CPA takes each component once.", nameof(components));

         // These names are rejected case-insensitively, even though the data-set lookups below
         // match names exactly.
         if(Unparameterised.Contains(names[i], StringComparer.OrdinalIgnoreCase))
            throw new ComponentNotInModelException(component.Name, "SRK-CPA", AssociatingNames.Concat(["any non-associating component"]));

         if(component.Kind == ComponentKind.Ion)
         {
            // Ions take SRK parameters from their tabulated critical constants and acentric factor.
            if(!IonData.TryGet(component.Name, out var ion))
               throw new ComponentNotInModelException(component.Name, "SRK-CPA", IonData.QualifiedIonNames);

            var tc = ion.CriticalTemperatureKelvin;
            // R Tc here uses the separate ion gas-constant value rather than GasConstant, so ion
            // parameters differ slightly from the fallback below for the same constants.
            var a = NeqSimGasConstant * tc;

            _a0[i] = OmegaA * a * a / ion.CriticalPressurePascal;
            _b[i] = OmegaB * a / ion.CriticalPressurePascal;
            // Soave's alpha slope from the acentric factor: omega = 0 gives 0.48, and omega = 0.3
            // gives 0.48 + 0.4722 - 0.01584 = 0.93636.
            _c1[i] = 0.48 + 1.574 * ion.AcentricFactor - 0.176 * ion.AcentricFactor * ion.AcentricFactor;
            _alpha[i] = (_c1[i], 0.0, 0.0);
            _tc[i] = tc;

            continue;
         }

         var associating = data.Associating.FirstOrDefault(a => a.Name == names[i]);

         if(associating is not null)
         {
            _a0[i] = associating.A0; _b[i] = associating.B; _c1[i] = associating.C1;
            // Three tabulated coefficients enable the Mathias-Copeman form below Tc; a null array
            // or any other length reduces to the one-term form with C1.
            _alpha[i] = associating.Alpha is { Length: 3 } ar ? (ar[0], ar[1], ar[2]) : (associating.C1, 0.0, 0.0);
            _tc[i] = associating.CriticalTemperature;

            // No site floors: the fitted parameters are used as they stand.
            sites.Add(new Site(i, true, associating.Donors, associating.AssociationEnergy, associating.AssociationVolume));
            // The donor site comes first and the acceptor second, with the same energy and volume.
            // A multiplicity of zero gives that site zero weight, so the solver treats it as
            // absent.
            sites.Add(new Site(i, false, associating.Acceptors, associating.AssociationEnergy, associating.AssociationVolume));

            continue;
         }

         // Fitted pure a0, b and c1 without association sites; anything else falls back to the SRK relation
         // with the critical constants and acentric factor from the register.
         var fitted = data.Fitted.FirstOrDefault(f => f.Name == names[i]);

         if(fitted is not null)
         {
            _a0[i] = fitted.A0; _b[i] = fitted.B; _c1[i] = fitted.C1;
            // Fitted entries use C1 as a one-term alpha both below and above Tc.
            _alpha[i] = (fitted.C1, 0.0, 0.0);
            _tc[i] = fitted.CriticalTemperature;

            continue;
         }

         // Fallback a0 = OmegaA (R Tc)^2 / Pc and b = OmegaB R Tc / Pc; for example, Tc = 190.6
         // and Pc = 4.599e6 give b ≈ 0.08664 × 1584.7 / 4.599e6 ≈ 2.99e-5.
         var rt = GasConstant * component.Tc;

         _a0[i] = OmegaA * rt * rt / component.Pc;
         _b[i] = OmegaB * rt / component.Pc;
         _c1[i] = 0.48 + 1.574 * component.Omega - 0.176 * component.Omega * component.Omega;
         _alpha[i] = (_c1[i], 0.0, 0.0);
         _tc[i] = component.Tc;
      }

      // Symmetric kij on the ordered pair, or the asymmetric pair once any binary present is asymmetric;
      // the temperature slope kijT is taken as given.
      _kx = new double[count, count];
      // _kx holds the ordered-pair kij and _k1 the temperature slope. Pairs without a binary entry
      // stay zero and mix by the plain geometric mean.
      _k1 = new double[count, count];

      // The choice is made once for the whole mixture. If any binary with both members present has
      // KijFirst differing from KijSecond, every present pair uses its two ordered values;
      // otherwise every pair uses Kij.
      var quantum = data.Binaries.Any(b => Array.IndexOf(names, b.First) >= 0 && Array.IndexOf(names, b.Second) >= 0 && b.KijFirst != b.KijSecond);

      foreach(var pair in data.Binaries)
      {
         // A pair listed more than once is overwritten by the later entry.
         var i = Array.IndexOf(names, pair.First);
         var j = Array.IndexOf(names, pair.Second);

         if(i < 0 || j < 0)
            continue;

         // Prepare blends the two ordered values by composition: x_i = 0.25, x_j = 0.75, kij = 0.1
         // and kji = 0 give l = 0.025.
         _kx[i, j] = quantum ? pair.KijFirst : pair.Kij;
         _k1[i, j] = pair.KijT;
         _kx[j, i] = quantum ? pair.KijSecond : pair.Kij;
         _k1[j, i] = pair.KijT;
      }

      // Solvation sites: non-associating solvating components receiving CPA inert sites from an associating
      // solvent. They are added after the pure sites, so the diagonal bonds come first regardless of order.
      foreach(var solvation in data.Solvation)
      {
         // A solvation entry counts only when both the solvated component and its associating
         // partner are present.
         var solvated = Array.IndexOf(names, solvation.Solvated);

         if(solvated < 0 || Array.IndexOf(names, solvation.Associating) < 0)
            continue;

         // A component that already owns a site gets no extra one. The inert acceptor added here
         // has zero energy and volume, so it bonds only through the solvation branch in Bonds.
         if(sites.All(s => s.Component != solvated))
            sites.Add(new Site(solvated, false, solvation.Sites, 0.0, 0.0));
      }

      _sites = sites.ToArray();
      // Bonds reads _sites and _b, so it must run after both are filled.
      _bonds = Bonds(names, data);
   }

   /// <summary>
   /// Reading this loads the data set on first access.
   /// </summary>
   public static IReadOnlyList<string> AssociatingNames =>
      [.. from associating in Data.Value.Associating select associating.Name];

   /// <summary>
   /// Reports the energy and volume of each component's first site, which is the donor for an
   /// associating component; components without sites report zeros.
   /// </summary>
   internal IReadOnlyList<CpaComponentParameters> ComponentParameters =>
      [.. from i in Enumerable.Range(0, _names.Length) let site = Array.Find(_sites, s => s.Component == i) select
       new CpaComponentParameters(_names[i], _a0[i], _b[i], _c1[i], site?.Energy ?? 0.0, site?.Volume ?? 0.0)];

   /// <summary>
   /// Returns _kx[i, j] and _k1[i, j] for the ordered pair.
   /// </summary>
   internal (double KijClassic, double KijQuantum) BinaryInteraction(int i, int j) => (_kx[i, j], _k1[i, j]);

   /// <summary>The number of components the model was built for.</summary>
   public int ComponentCount => _a0.Length;

   /// <summary>
   /// x needs one entry per component in constructor order. A model without sites skips the
   /// association work entirely.
   /// </summary>
   public ResidualHelmholtz Evaluate(double T, double rho, ReadOnlySpan<double> x)
   {
      var physical = Physical(T, rho, x, [], Terms.Full);

      if(_sites.Length == 0)
         return physical;

      var association = Association(T, rho, x, [], Terms.Full);

      return new(
         physical.Alpha + association.Alpha,
         physical.RhoAlphaRho + association.RhoAlphaRho,
         physical.Rho2AlphaRhoRho + association.Rho2AlphaRhoRho,
         physical.TAlphaT + association.TAlphaT,
         physical.T2AlphaTT + association.T2AlphaTT,
         physical.RhoTAlphaRhoT + association.RhoTAlphaRhoT);
   }

   /// <summary>alpha and its two density derivatives at one state.</summary>
   internal (double Alpha, double RhoAlphaRho, double Rho2AlphaRhoRho) EvaluateDensityTerms(
      double T, double rho, ReadOnlySpan<double> x)
   {
      // Terms.Density skips all temperature work in both parts.
      var physical = Physical(T, rho, x, [], Terms.Density);

      if(_sites.Length == 0)
         return (physical.Alpha, physical.RhoAlphaRho, physical.Rho2AlphaRhoRho);

      var association = Association(T, rho, x, [], Terms.Density);

      return (
         physical.Alpha + association.Alpha,
         physical.RhoAlphaRho + association.RhoAlphaRho,
         physical.Rho2AlphaRhoRho + association.Rho2AlphaRhoRho);
   }

   /// <summary>The composition derivatives of alpha only.</summary>
   public void CompositionDerivatives(double T, double rho, ReadOnlySpan<double> x, Span<double> dAlphaDx)
   {
      // The physical part overwrites dAlphaDx entry by entry, and the association part is then
      // added from a separate buffer; dAlphaDx must hold at least x.Length entries.
      Physical(T, rho, x, dAlphaDx, Terms.Composition);

      if(_sites.Length == 0)
         return;

      // Up to 64 components the buffer lives on the stack; larger mixtures allocate.
      Span<double> association = x.Length <= 64 ? stackalloc double[x.Length] : new double[x.Length];

      Association(T, rho, x, association, Terms.Composition);

      for(var i = 0; i < x.Length; ++i)
         dAlphaDx[i] += association[i];
   }

   /// <summary>
   /// Returns 1/(4b). For example, x = (0.5, 0.5) with b = (2e-5, 4e-5) gives b = 3e-5 and about
   /// 8333. An all-zero composition gives b = 0 and an infinite result.
   /// </summary>
   public double ReducingDensity(ReadOnlySpan<double> x)
   {
      // SRK's covolume mixing rule.
      var b = 0.0;

      for(var i = 0; i < x.Length; ++i)
         b += x[i] * _b[i];

      return 0.25 / b;
   }

   /// <summary>
   /// Composition derivatives treat each x_j as independent at fixed T and rho. Only Terms.Full
   /// computes grho and gtt, so other modes return zero temperature terms.
   /// </summary>
   private ResidualHelmholtz Physical(
      double T, double rho, ReadOnlySpan<double> x, Span<double> dAlphaDx, Terms terms)
   {
      var full = terms == Terms.Full;
      var count = x.Length;
      var mixture = Mixture(T, x);

      var a = mixture.A;
      var b = mixture.B;
      var rt = GasConstant * T;
      // y = b rho must stay below one for -ln(1 - y) to be finite.
      var y = b * rho;
      var log1py = Log(1.0 + y);
      var r = a / (b * rt);
      // grho is T dr/dT for r = a/(bRT), giving T d(alpha)/dT = -grho ln(1 + y).
      var grho = full ? (T * mixture.AT - a) / (b * rt) : 0.0;
      // gtt is T^2 d^2r/dT^2, from differentiating a/T twice.
      var gtt = full ? (T * T * mixture.ATT - 2.0 * T * mixture.AT + 2.0 * a) / (b * rt) : 0.0;

      // alpha = -ln(1 - b rho) - a / (b R T) ln(1 + b rho), with y = b rho.
      var aEta = y / (1.0 - y) - r * y / (1.0 + y);
      // aEta is rho d(alpha)/drho and aEtaEta is rho d(aEta)/drho; the returned second-derivative
      // term subtracts aEta because rho^2 alpha'' = rho(rho alpha')' - rho alpha'.
      var aEtaEta = y / ((1.0 - y) * (1.0 - y)) - r * y / ((1.0 + y) * (1.0 + y));

      if(!dAlphaDx.IsEmpty)
      {
         var a10 = mixture.DA;

         for(var j = 0; j < count; ++j)
         {
            var aj = rho * _b[j];
            // Quotient rule on r = a/(bRT), using da/dx_j from Prepare and db/dx_j = b_j.
            var grhoj = (a10[j] * b - a * _b[j]) / (b * b * rt);

            // Derivatives of -ln(1 - y) and -r ln(1 + y) with respect to x_j, where dy/dx_j = rho
            // b_j.
            dAlphaDx[j] = aj / (1.0 - y) - grhoj * log1py - r * aj / (1.0 + y);
         }
      }

      return new(
         -Log(1.0 - y) - r * log1py,
         aEta,
         aEtaEta - aEta,
         -grho * log1py,
         -gtt * log1py,
         -grho * y / (1.0 + y));
   }

   /// <summary>The mixture's a(T) and b for this model, temperature and composition, held per thread.</summary>
   private PhysicalMixture Mixture(double T, ReadOnlySpan<double> x)
   {
      // Each thread holds one cached mixture. The next call at a different state overwrites it, so
      // its DA array must be read before then.
      var mixture = t_physical ??= new();

      // A hit needs the same instance, an exactly equal temperature and an element-wise equal
      // composition; a NaN temperature never compares equal and always recomputes.
      if(mixture.Model != _model || mixture.T != T || mixture.Components != x.Length || !x.SequenceEqual(mixture.X))
      {
         // The arrays are reallocated only when the component count changes.
         if(mixture.X.Length != x.Length)
         {
            mixture.X = new double[x.Length];
            mixture.DA = new double[x.Length];
         }

         mixture.Model = _model;
         mixture.T = T;
         mixture.Components = x.Length;
         x.CopyTo(mixture.X);
         Prepare(T, x, mixture);
      }

      return mixture;
   }

   /// <summary>
   /// a(T), its two temperature derivatives, b and the composition derivatives of a for one composition.
   /// </summary>
   private void Prepare(double T, ReadOnlySpan<double> x, PhysicalMixture mixture)
   {
      var count = x.Length;
      Span<double> alpha = count <= 64 ? stackalloc double[count] : new double[count];
      Span<double> alphaT = count <= 64 ? stackalloc double[count] : new double[count];
      Span<double> alphaTT = count <= 64 ? stackalloc double[count] : new double[count];

      for(var i = 0; i < count; ++i)
      {
         // Mathias-Copeman at or below the critical temperature, Soave above it.
         var root = Sqrt(T / _tc[i]);
         // d = 1 - sqrt(T/Tc), with dd/dT = -sqrt(T/Tc)/(2T) and d^2d/dT^2 = sqrt(T/Tc)/(4T^2).
         var difference = 1.0 - root;
         var firstDifference = -root / (2.0 * T);
         var secondDifference = root / (4.0 * T * T);
         // Above Tc only _c1 is used, not the tabulated Mathias-Copeman set. At T = Tc, d = 0 and
         // both forms give h = 1.
         var (c1, c2, c3) = T <= _tc[i] ? _alpha[i] : (_c1[i], 0.0, 0.0);
         // Horner form of 1 + c1 d + c2 d^2 + c3 d^3. For example, T = 0.81 Tc with c1 = 0.5 and
         // c2 = c3 = 0 gives d = 0.1, h = 1.05 and a_i = 1.1025 a0.
         var h = 1.0 + difference * (c1 + difference * (c2 + difference * c3));
         var firstQuadratic = c1 + difference * (2.0 * c2 + 3.0 * difference * c3);
         var firstH = firstQuadratic * firstDifference;
         var secondH = (2.0 * c2 + 6.0 * c3 * difference) * firstDifference * firstDifference + firstQuadratic * secondDifference;

         // a_i = a0 h^2, so a_i' = 2 a0 h h' and a_i'' = 2 a0 (h'^2 + h h'').
         alpha[i] = _a0[i] * h * h;
         alphaT[i] = 2.0 * _a0[i] * h * firstH;
         alphaTT[i] = 2.0 * _a0[i] * (firstH * firstH + h * secondH);
      }

      var a = 0.0;
      var aT = 0.0;
      var aTT = 0.0;
      var b = 0.0;
      var da = mixture.DA;

      for(var i = 0; i < count; ++i)
      {
         b += x[i] * _b[i];
         da[i] = 0.0;

         for(var j = 0; j < count; ++j)
         {
            // Temperature derivatives of sqrt(a_i a_j) by the chain rule. A zero product, as from
            // a0 = 0, yields zero derivatives instead of a division by zero.
            var aij = Sqrt(alpha[i] * alpha[j]);
            var alphaDerivative = aij > 0.0 ? (alphaT[i] * alpha[j] + alpha[i] * alphaT[j]) / (2.0 * aij) : 0.0;
            var alphaSecondDerivative = aij > 0.0
               ? (alphaTT[i] * alpha[j] + 2.0 * alphaT[i] * alphaT[j] + alpha[i] * alphaTT[j]) / (2.0 * aij)
                 - alphaDerivative * alphaDerivative / aij
               : 0.0;
            var total = x[i] + x[j];
            // l is zero on the diagonal and when both fractions are zero or their sum is NaN; it
            // equals kij whenever both ordered entries are the same.
            var l = i == j || !(total > 0.0)
               ? 0.0
               : (x[i] * _kx[i, j] + x[j] * _kx[j, i]) / total;
            // lx is dl/dx_i = (k_ij - l)/(x_i + x_j).
            var lx = i == j || !(total > 0.0)
               ? 0.0
               : (_kx[i, j] - l) / total;
            // The k1 term also adds -k1 a_ij to a_T and -2 k1 a_ij' to a_TT below.
            var k = 1.0 - (l + _k1[i, j] * T);
            var cross = k * aij;

            a += x[i] * x[j] * cross;
            aT += x[i] * x[j] * (k * alphaDerivative - _k1[i, j] * aij);
            aTT += x[i] * x[j] * (k * alphaSecondDerivative - 2.0 * _k1[i, j] * alphaDerivative);
            // da/dx_i is the direct part 2 sum_j x_j k a_ij, plus the l_ij dependence counted
            // twice, because l_ij sits in both the (i,j) and (j,i) entries.
            da[i] += 2.0 * x[j] * cross - 2.0 * x[i] * x[j] * aij * lx;
         }
      }

      mixture.A = a;
      mixture.AT = aT;
      mixture.ATT = aTT;
      mixture.B = b;
   }

   /// <summary>
   /// The Wertheim association contribution
   ///   alpha = sum_s w_s (ln X_s - X_s + 1) - 1/2 sum_st w_s w_t X_s X_t K_st
   /// with its density, temperature and composition derivatives. K carries the simplified radial
   /// distribution function 1 / (1 - 1.9 eta), eta = 0.25 b rho; the implicit response of the site
   /// fractions enters through one Hessian solve per derivative.
   /// </summary>
   private ResidualHelmholtz Association(
      double T, double rho, ReadOnlySpan<double> x, Span<double> dAlphaDx, Terms terms)
   {
      // Terms.Composition skips both Hessian solves; Terms.Density keeps the density solve but
      // drops all temperature work.
      var full = terms == Terms.Full;
      var density = terms != Terms.Composition;
      var count = _sites.Length;
      // The finally block frees the borrowed buffers even if a step throws.
      var scratch = Take(count);

      try
      {

      var weightedSum = 0.0;

      for(var j = 0; j < x.Length; ++j)
         weightedSum += x[j] * _b[j];

      // rhoMix is eta = 0.25 b rho. For example, b = 3e-5 and rho = 10000 give 0.075, corr1 =
      // 1/0.8575 ≈ 1.166 and corr2 ≈ 0.166.
      var rhoMix = 0.25 * weightedSum * rho;
      // corr1 = 1 / (1 - 1.9 eta) is the radial distribution function, corr2 = 1.9 eta corr1 its
      // logarithmic density derivative.
      var corr1 = 1.0 / (1.0 - 1.9 * rhoMix);
      var corr2 = 1.9 * corr1 * rhoMix;

      var weights = scratch.W;

      // A site's weight is its component's mole fraction times its multiplicity; zero weight marks
      // an absent site.
      for(var i = 0; i < count; ++i)
         weights[i] = x[_sites[i].Component] * _sites[i].Multiplicity;

      var siteCount = weights.Length;
      var k = scratch.K;
      var kRho = scratch.KRho;
      var kRho2 = scratch.KRho2;
      var kT = scratch.KT;
      var kT2 = scratch.KT2;
      var kRhoT = scratch.KRhoT;
      // The buffers are reused between calls, and site pairs without a bond must read zero.
      Array.Clear(k); Array.Clear(kRho); Array.Clear(kRho2);

      if(full)
      {
         Array.Clear(kT); Array.Clear(kT2); Array.Clear(kRhoT);
      }

      // Holds per-bond powers of (exp(E/RT) - 1) and their temperature factors, cached per thread
      // for the last temperature.
      var bondFactors = BondFactors(T);
      var powers = bondFactors.Powers;
      var factorIndex = 0;

      for(var m = 0; m < _bonds.Length; ++m)
      {
         var bond = _bonds[m];

         // K = rho g(eta) × prefactor × each power. factorIndex walks Powers in the same bond and
         // factor order that BondFactors used to fill it.
         var d = rho * corr1 * bond.Prefactor;

         for(var factor = 0; factor < bond.Factors.Length; ++factor)
            d *= powers[factorIndex++];

         var plusOne = 1.0 + corr2;
         var temperatureFactor = bondFactors.TFactor[m];
         var temperatureSquareFactor = bondFactors.T2Factor[m];

         // Each bond lists one donor-acceptor pair but is stored in both orders, so every matrix
         // is symmetric.
         k[bond.S * siteCount + bond.T] = d;
         // rho dK/drho = K(1 + corr2), since rho d(ln g)/drho = corr2; rho^2 d^2K/drho^2 works out
         // to 2 K corr2 (1 + corr2).
         kRho[bond.S * siteCount + bond.T] = d * plusOne;
         kRho2[bond.S * siteCount + bond.T] = d * 2.0 * corr2 * plusOne;
         k[bond.T * siteCount + bond.S] = d;
         kRho[bond.T * siteCount + bond.S] = d * plusOne;
         kRho2[bond.T * siteCount + bond.S] = d * 2.0 * corr2 * plusOne;

         if(full)
         {
            // kT = T dK/dT and kT2 = T^2 d^2K/dT^2 come from the cached temperature factors; kRhoT
            // adds the same density factor as kRho.
            kT[bond.S * siteCount + bond.T] = d * temperatureFactor;
            kT2[bond.S * siteCount + bond.T] = d * temperatureSquareFactor;
            kRhoT[bond.S * siteCount + bond.T] = d * temperatureFactor * plusOne;
            kT[bond.T * siteCount + bond.S] = d * temperatureFactor;
            kT2[bond.T * siteCount + bond.S] = d * temperatureSquareFactor;
            kRhoT[bond.T * siteCount + bond.S] = d * temperatureFactor * plusOne;
         }
      }

      // Both paths return the scratch XS array, filled either from a bit-exact cache hit or by a
      // fresh solve.
      var xs = HeldSiteFractions(T, rho, x, scratch) ?? SiteFractions(T, rho, x, weights, k, scratch);

      var f = 0.0;
      var i1 = 0.0;
      var i2 = 0.0;
      var grho = 0.0;
      var it = 0.0;
      var it2 = 0.0;
      var igt = 0.0;
      var gxRho = scratch.GRho;
      var gxT = scratch.GT;
      Array.Clear(gxRho);

      if(full)
         Array.Clear(gxT);

      // X is stationary, so first derivatives need only the explicit K derivatives. gxRho and gxT
      // collect rho and T times d(df/dX_s) for the implicit second-derivative corrections.
      for(var s = 0; s < siteCount; ++s)
      {
         // Absent sites add nothing to f, either here or through r, which carries both weights.
         if(weights[s] > 0.0)
            f += weights[s] * (Log(xs[s]) - xs[s] + 1.0);

         for(var t = 0; t < siteCount; ++t)
         {
            var r = weights[s] * weights[t] * xs[s] * xs[t];
            var d = k[s * siteCount + t];
            f -= 0.5 * r * d;
            i1 -= 0.5 * r * kRho[s * siteCount + t];
            i2 -= 0.5 * r * kRho2[s * siteCount + t];
            gxRho[s] -= weights[s] * weights[t] * xs[t] * kRho[s * siteCount + t];

            if(full)
            {
               it -= 0.5 * r * kT[s * siteCount + t];
               it2 -= 0.5 * r * kT2[s * siteCount + t];
               igt -= 0.5 * r * kRhoT[s * siteCount + t];
               gxT[s] -= weights[s] * weights[t] * xs[t] * kT[s * siteCount + t];
            }
         }
      }

      var present = scratch.Present;
      // Solves and dot products cover only sites with positive weight, in ascending order.
      var presentCount = PresentSites(weights, siteCount, present);

      var rho1 = scratch.Rho;
      var t1 = scratch.T;

      if(density)
      {
         // rho1 = -H^-1 gxRho, so subtracting the dot product adds gxRho^T H^-1 gxRho. A failed
         // factorisation leaves NaN in these totals.
         SolveHessian(present, presentCount, weights, xs, k, gxRho, rho1, scratch);
         i2 -= Dot(gxRho, rho1, present, presentCount);
      }

      if(full)
      {
         // The temperature solve supplies the T-T correction and, paired with gxRho, the mixed
         // rho-T correction.
         SolveHessian(present, presentCount, weights, xs, k, gxT, t1, scratch);
         it2 -= Dot(gxT, t1, present, presentCount);
         igt -= Dot(gxRho, t1, present, presentCount);
      }

      if(!dAlphaDx.IsEmpty)
      {
         // result is sum w_s w_t X_s X_t K_st. K scales with g(eta), and d(ln g)/dx_m = corr2 b_m
         // / sum x b, which gives every component's first term.
         var result = 0.0;

         for(var i = 0; i < siteCount; ++i)
            for(var j = 0; j < siteCount; ++j)
               result += weights[i] * weights[j] * xs[i] * xs[j] * k[i * siteCount + j];

         for(var m = 0; m < x.Length; ++m)
            dAlphaDx[m] = -0.5 * result * corr2 * _b[m] / weightedSum;

         // Each site then adds, through dw/dx = multiplicity, ln X - X + 1 - X sum_j w_j X_j K_ij;
         // components without sites keep only the g term.
         for(var i = 0; i < siteCount; ++i)
         {
            var g = 0.0;

            for(var j = 0; j < siteCount; ++j)
               g += weights[j] * xs[j] * k[i * siteCount + j];

            var site = _sites[i];

            // Sites of absent components use the fractions set after the solve, so ln X stays
            // finite at infinite dilution.
            dAlphaDx[site.Component] += site.Multiplicity * (Log(xs[i]) - xs[i] + 1.0 - xs[i] * g);
         }
      }

      return new(f, i1, i2, it, it2, igt);

      } finally { scratch.InUse = false; }
   }

   private HeldBondFactors BondFactors(double T)
   {
      var cache = t_bondFactors ?? (t_bondFactors = new());

      // T is compared bit for bit; the NaN start value in HeldBondFactors never matches a finite
      // temperature.
      if(cache.Model == _model && BitConverter.DoubleToInt64Bits(cache.T) == BitConverter.DoubleToInt64Bits(T))
         return cache;

      var count = 0;

      foreach(var bond in _bonds) count += bond.Factors.Length;

      // The arrays are resized only when the bond layout differs from the cached one.
      if(cache.Powers.Length != count) cache.Powers = new double[count];

      if(cache.TFactor.Length != _bonds.Length)
      {
         cache.TFactor = new double[_bonds.Length];
         cache.T2Factor = new double[_bonds.Length];
      }

      var factor = 0;

      for(var bond = 0; bond < _bonds.Length; ++bond)
      {
         var temperatureFactor = 0.0;
         var temperatureSquareFactor = 0.0;

         foreach(var (energy, multiplicity) in _bonds[bond].Factors)
         {
            // For example, E = 2RT gives x = 2 and e^2 - 1 ≈ 6.389; a multiplicity of 0.5 gives
            // about 2.528.
            var x = energy / (GasConstant * T);
            var ex = Exp(x);

            cache.Powers[factor++] = Pow(ex - 1.0, multiplicity);
            // dT is T d ln(e^x - 1)/dT = -x e^x/(e^x - 1); TFactor sums multiplicity × dT, so T
            // dK/dT = K × TFactor.
            var dT = -x * ex / (ex - 1.0);
            temperatureFactor += multiplicity * dT;
            // This is T^2 times the second derivative of ln(e^x - 1); adding TFactor^2 below turns
            // it into T^2 K''/K.
            temperatureSquareFactor += multiplicity * (x * (x + 2.0) * ex / (ex - 1.0) - dT * dT);
         }

         cache.TFactor[bond] = temperatureFactor;
         cache.T2Factor[bond] = temperatureSquareFactor + temperatureFactor * temperatureFactor;
      }

      cache.Model = _model; cache.T = T;
      return cache;
   }

   private double[]? HeldSiteFractions(double T, double rho, ReadOnlySpan<double> x, Scratch scratch)
   {
      var holders = t_siteFractions;

      if(holders is null)
         return null;

      // A hit needs a bit-exact match of instance, T, rho and every x entry. The result is copied,
      // so later writes to scratch leave the cache unchanged.
      foreach(var holder in holders)
      {
         if(!holder.Matches(_model, T, rho, x))
            continue;

         var xs = scratch.XS;
         holder.XS.CopyTo(xs, 0);
         return xs;
      }

      return null;
   }

   private void HoldSiteFractions(double T, double rho, ReadOnlySpan<double> x, double[] xs)
   {
      // Two slots alternate per thread, so the results for the two most recently solved states are
      // kept.
      var holders = t_siteFractions ??= [new(), new()];
      var holder = holders[t_nextSiteFractions];
      t_nextSiteFractions = 1 - t_nextSiteFractions;
      holder.Hold(_model, T, rho, x, xs);
   }

   private double[] SiteFractions(double T, double rho, ReadOnlySpan<double> x, double[] w, double[] k, Scratch scratch)
   {
      // Start all sites at one; up to 30 damped substitution steps, then Newton on the mass-action equations.
      var count = _sites.Length;
      var xs = scratch.XS;

      // Every solve starts from X = 1, so the result depends only on the state and K, not on
      // earlier calls.
      for(var i = 0; i < count; ++i)
         xs[i] = 1.0;

      var present = scratch.Present;
      var presentCount = PresentSites(w, count, present);
      var next = scratch.Next;
      var wx = scratch.WX;

      // Each step averages the old value with 1/(1 + sum_j w_j X_j K_ij). For example, one
      // self-bonding site with w K = 2 starts with next = 1/3 and gets X = 2/3.
      for(var iteration = 0; iteration < 30; ++iteration)
      {
         var maxChange = 0.0;

         for(var i = 0; i < count; ++i)
            wx[i] = w[i] * xs[i];

         for(var i = 0; i < count; ++i)
         {
            var sum = 0.0;

            for(var j = 0; j < count; ++j)
               sum += wx[j] * k[i * count + j];

            next[i] = 1.0 / (1.0 + sum);
         }

         for(var i = 0; i < count; ++i)
         {
            var change = 0.5 * (xs[i] + next[i]);
            maxChange = Max(maxChange, Abs(change - xs[i]));
            xs[i] = change;
         }

         // The loop stops once no fraction moves by 1e-6; otherwise Newton takes over after 30
         // steps.
         if(maxChange < 1e-6)
            break;
      }

      var gradient = scratch.Gradient;
      var step = scratch.Step;

      // Up to 50 Newton steps. A failed factorisation falls back to a damped substitution step, and a step
      // that would make a fraction non-positive is shortened.
      for(var iteration = 0; iteration < 50; ++iteration)
      {
         var error = 0.0;

         for(var i = 0; i < count; ++i)
            wx[i] = w[i] * xs[i];

         // Only present sites are iterated. gradient is df/dX_i, and error is the largest
         // mass-action residual |1 - X_i(1 + sum)|.
         for(var m = 0; m < presentCount; ++m)
         {
            var i = present[m];
            var sum = 0.0;

            for(var j = 0; j < count; ++j)
               sum += wx[j] * k[i * count + j];

            gradient[i] = w[i] * (1.0 / xs[i] - 1.0 - sum);
            next[i] = 1.0 / (1.0 + sum);
            error = Max(error, Abs(1.0 - xs[i] * (1.0 + sum)));
         }

         // The negated comparison also ends the loop on a NaN error.
         if(!(error > 1e-14))
            break;

         // step = -H^-1 gradient, so xs -= step is a Newton step toward the stationary point of f.
         if(!SolveHessian(present, presentCount, w, xs, k, gradient, step, scratch))
         {
            for(var m = 0; m < presentCount; ++m)
            {
               var i = present[m];

               xs[i] = 0.5 * (xs[i] + next[i]);
            }

            continue;
         }

         var alpha = 1.0;

         for(var m = 0; m < presentCount; ++m)
         {
            var i = present[m];

            // Only a step larger than the fraction triggers this, and the cap leaves at least a
            // tenth of the old value: xs = 0.2 with step = 0.4 gives alpha = 0.45 and xs = 0.02.
            if(xs[i] - step[i] <= 0.0)
               alpha = Min(alpha, 0.9 * xs[i] / step[i]);
         }

         for(var m = 0; m < presentCount; ++m)
         {
            var i = present[m];

            xs[i] -= alpha * step[i];
         }
      }

      // Absent sites skip the Newton stage, so their fractions come from the converged present
      // sites by mass action; the composition derivative needs them.
      for(var i = 0; i < count; ++i)
      {
         if(w[i] > 0.0)
            continue;

         var connected = 0.0;

         for(var j = 0; j < presentCount; ++j)
         {
            var idx = present[j];
            connected += w[idx] * xs[idx] * k[i * count + idx];
         }

         xs[i] = 1.0 / (1.0 + connected);
      }

      // The result is stored before returning, so a repeat call at the same state reuses it.
      HoldSiteFractions(T, rho, x, xs);
      return xs;
   }

   /// <summary>Indices with positive weight, ascending -- the mask every SolveHessian call uses.</summary>
   private static int PresentSites(double[] w, int m, int[] present)
   {
      var n = 0;

      for(var i = 0; i < m; ++i)
         if(w[i] > 0.0)
            present[n++] = i;

      return n;
   }

   /// <summary>Sum of a[i]*b[i] over the present indices only, ascending.</summary>
   private static double Dot(double[] a, double[] b, int[] present, int count)
   {
      var sum = 0.0;

      for(var t = 0; t < count; ++t)
      {
         var i = present[t];
         sum += a[i] * b[i];
      }

      return sum;
   }

   private static bool SolveHessian(
      int[] present, int count, double[] w, double[] xs, double[] k, double[] v, double[] destination, Scratch scratch)
   {
      // Cholesky solve of H_ij = w_i w_j K_ij + delta_ij w_i / X_i^2 over the present sites; the destination
      // receives -H^-1 v on those sites and zero elsewhere. A non-positive pivot fills the destination with
      // NaN and reports failure.
      var n = scratch.Sites;
      // c holds the lower Cholesky factor in compact present-site indices, with row stride n.
      var c = scratch.Hessian;
      var q = scratch.HessianY;

      for(var s = 0; s < count; ++s)
      {
         var i = present[s];

         for(var t = 0; t <= s; ++t)
         {
            var j = present[t];
            // H is the negative of the Hessian of f in X; a successful factorisation shows it is
            // positive definite.
            var h = w[i] * w[j] * k[i * n + j] + (s == t ? w[i] / (xs[i] * xs[i]) : 0.0);

            for(var m = 0; m < t; ++m)
               h -= c[s * n + m] * c[t * n + m];

            // The negated comparison also catches a NaN pivot.
            if(s == t && !(h > 0.0))
            {
               Array.Fill(destination, double.NaN);
               return false;
            }

            c[s * n + t] = s == t ? Sqrt(h) : h / c[t * n + t];
         }
      }

      // Forward substitution solves L q = v; the back substitution then solves L^T q = q in place.
      for(var s = 0; s < count; ++s)
      {
         var d = v[present[s]];

         for(var m = 0; m < s; ++m)
            d -= c[s * n + m] * q[m];

         q[s] = d / c[s * n + s];
      }

      for(var s = count - 1; s >= 0; --s)
      {
         var d = q[s];

         for(var m = s + 1; m < count; ++m)
            d -= c[m * n + s] * q[m];

         q[s] = d / c[s * n + s];
      }

      var du = destination;
      Array.Clear(du);

      for(var s = 0; s < count; ++s)
         du[present[s]] = -q[s];

      return true;
   }
   /// <summary>
   /// A matching idle buffer is marked in use and returned. A busy one, as in a nested call on the
   /// same thread, yields a fresh uncached buffer, and a different site count replaces the cached
   /// one.
   /// </summary>
   private static Scratch Take(int sites)
   {
      var cached = t_scratch;

      if(cached is null || cached.Sites != sites)
         return t_scratch = new(sites);

      if(cached.InUse)
         return new(sites);

      cached.InUse = true;
      return cached;
   }

   /// <summary>
   /// Every donor-acceptor site pair. Self-association and CR-1 cross pairs bond with the combined energy and
   /// volume (the tabulated cross values where given) times the mean covolume; other cross pairs between
   /// associating sites use the geometric mean of the site strengths; inert acceptor sites bond only through
   /// a tabulated solvation entry.
   /// </summary>
   private Bond[] Bonds(string[] names, CpaData data)
   {
      var bonds = new List<Bond>();

      // Only donor-to-acceptor pairs are listed, so each bond is stored once and mirrored into K
      // by Association.
      for(var s = 0; s < _sites.Length; ++s)
      {
         for(var t = 0; t < _sites.Length; ++t)
         {
            if(!(_sites[s] is var S && _sites[t] is var T) || !S.Donor || T.Donor)
               continue;

            var i = S.Component;
            var j = T.Component;
            // rdf is the mean covolume of the two components, the volume scale of self and CR-1
            // bonds.
            var rdf = 0.5 * (_b[i] + _b[j]);

            if(T.Energy > 0.0)
            {
               // Cross pairs without a CR-1 entry use the geometric-mean rule on the site parameters.
               var cross = i == j ? null : Array.Find(data.CrossAssociation,
                  c => (c.First == names[i] && c.Second == names[j]) || (c.First == names[j] && c.Second == names[i]));

               // Two half-power factors give K proportional to sqrt((e^{E_s/RT} - 1)(e^{E_t/RT} -
               // 1)) × sqrt(V_s b_i V_t b_j); a self pair never takes this branch.
               if(i != j && cross?.Rule != "CR-1")
               {
                  bonds.Add(new(s, t, [(S.Energy, 0.5), (T.Energy, 0.5)], Sqrt(S.Volume * _b[i] * T.Volume * _b[j])));
                  continue;
               }

               // Without tabulated values the energy is the arithmetic mean and the volume the
               // geometric mean; for a self pair both reduce to the component's own values.
               var qenergy = cross?.CrossEnergy ?? 0.5 * (S.Energy + T.Energy);
               var qvolume = cross?.CrossVolume ?? Sqrt(S.Volume * T.Volume);

               bonds.Add(new(s, t, [(qenergy, 1.0)], qvolume * rdf));
               continue;
            }

            // Reached when the acceptor has no positive energy, as with inert solvation sites. The
            // entry must name the acceptor's component as solvated and the donor's as associating.
            // A missing CrossEnergy uses half the donor's energy.
            var solvation = Array.Find(data.Solvation, v => v.Solvated == names[j] && v.Associating == names[i]);

            if(solvation is not null)
               bonds.Add(new(s, t, [(solvation.CrossEnergy ?? 0.5 * S.Energy, 1.0)], solvation.CrossVolume * rdf));
         }
      }

      return [.. bonds];
   }

   private static CpaData Load()
   {
      // Loaded once through Data; a missing resource or a JSON null throws UnreachableException.
      using var resource = typeof(Cpa).Assembly.GetManifestResourceStream(ResourceName)
         ?? throw new UnreachableException($"Embedded resource {ResourceName} is missing.");

      return System.Text.Json.JsonSerializer.Deserialize<CpaData>(resource, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true })
         ?? throw new UnreachableException($"Embedded resource {ResourceName} is empty.");
   }

   /// <summary>
   /// Working arrays for one association evaluation; site-by-site matrices are flat and row-major,
   /// with stride Sites.
   /// </summary>
   private sealed class Scratch(int sites)
   {
      public int Sites { get; } = sites;
      public bool InUse { get; set; }
      public double[] K { get; } = new double[sites * sites];
      public double[] KRho { get; } = new double[sites * sites];
      public double[] KRho2 { get; } = new double[sites * sites];
      public double[] KT { get; } = new double[sites * sites];
      public double[] KT2 { get; } = new double[sites * sites];
      public double[] KRhoT { get; } = new double[sites * sites];
      public double[] Hessian { get; } = new double[sites * sites];
      public double[] W { get; } = new double[sites];
      public double[] GRho { get; } = new double[sites];
      public double[] GT { get; } = new double[sites];
      public double[] XS { get; } = new double[sites];
      public double[] Next { get; } = new double[sites];
      public double[] Gradient { get; } = new double[sites];
      public double[] WX { get; } = new double[sites];
      public int[] Present { get; } = new int[sites];
      public double[] HessianY { get; } = new double[sites];
      public double[] Step { get; } = new double[sites];
      public double[] Rho { get; } = new double[sites];
      public double[] T { get; } = new double[sites];
   }

   /// <summary>
   /// Per-thread record of the last state with its a, a_T, a_TT, b and da/dx.
   /// </summary>
   private sealed class PhysicalMixture
   {
      public int Model { get; set; }
      public double T { get; set; }
      public int Components { get; set; }
      public double A { get; set; }
      public double AT { get; set; }
      public double ATT { get; set; }
      public double B { get; set; }
      public double[] X { get; set; } = [];
      public double[] DA { get; set; } = [];
   }

   private sealed class HeldBondFactors
   {
      public int Model { get; set; }
      public double T { get; set; } = double.NaN;
      public double[] Powers { get; set; } = [];
      public double[] TFactor { get; set; } = [];
      public double[] T2Factor { get; set; } = [];
   }

   /// <summary>
   /// One cached site-fraction solution, keyed by instance and by the raw bits of T, rho and x.
   /// </summary>
   private sealed class SiteFractionSolve
   {
      private int _model;
      private long _t, _rho;
      private double[] _x = [];

      public double[] XS { get; private set; } = [];

      /// <summary>
      /// An empty XS marks a slot that has never been filled.
      /// </summary>
      public bool Matches(int model, double T, double rho, ReadOnlySpan<double> x) =>
          XS.Length != 0 && _model == model && _t == BitConverter.DoubleToInt64Bits(T) &&
          _rho == BitConverter.DoubleToInt64Bits(rho) && MemoryMarshal.Cast<double, long>(x).SequenceEqual(MemoryMarshal.Cast<double, long>(_x.AsSpan()));

      public void Hold(int model, double T, double rho, ReadOnlySpan<double> x, double[] xs)
      {
         if(_x.Length != x.Length) _x = new double[x.Length];

         if(XS.Length != xs.Length) XS = new double[xs.Length];

         _model = model;
         _t = BitConverter.DoubleToInt64Bits(T);
         _rho = BitConverter.DoubleToInt64Bits(rho);
         x.CopyTo(_x);
         xs.CopyTo(XS, 0);
      }
   }

   /// <summary>
   /// Energy and Volume are zero for inert solvation sites.
   /// </summary>
   private sealed record Site(int Component, bool Donor, int Multiplicity, double Energy, double Volume);
   /// <summary>
   /// S is the donor and T the acceptor index in _sites; each Factors entry contributes
   /// (exp(Energy/RT) - 1)^Multiplicity.
   /// </summary>
   private sealed record Bond(int S, int T, (double Energy, double Multiplicity)[] Factors, double Prefactor);
   private sealed record CpaData(
      CpaAssociating[] Associating, CpaFitted[] Fitted, CpaCross[] CrossAssociation, CpaBinary[] Binaries, CpaSolvation[] Solvation);
   private sealed record CpaCross(string First, string Second, string Rule, double? CrossEnergy, double? CrossVolume);
   private sealed record CpaFitted(string Name, double A0, double B, double C1, double CriticalTemperature);
   private sealed record CpaAssociating(
      string Name, double A0, double B, double C1, double[]? Alpha, double CriticalTemperature, double AssociationEnergy,
      double AssociationVolume, string Scheme, int Donors, int Acceptors);
   private sealed record CpaBinary(string First, string Second, double Kij, double KijT, double KijFirst, double KijSecond);
   private sealed record CpaSolvation(string Solvated, string Associating, double CrossVolume, double? CrossEnergy, int Sites);

   private readonly string[] _names;
   private readonly double[] _a0, _b, _c1, _tc;
   private readonly (double, double, double)[] _alpha;
   private readonly double[,] _kx, _k1;
   private readonly Site[] _sites;
   private readonly Bond[] _bonds;
   /// <summary>
   /// Unique per instance; it keys every per-thread cache so different models on one thread never
   /// share results.
   /// </summary>
   private readonly int _model = Interlocked.Increment(ref s_nextModel);

   /// <summary>SRK's Omega_a and Omega_b in exact form.</summary>
   private static readonly double OmegaA = 1.0 / (9.0 * (Cbrt(2.0) - 1.0));
   /// <summary>
   /// These evaluate to about 0.42748 and 0.08664.
   /// </summary>
   private static readonly double OmegaB = (Cbrt(2.0) - 1.0) / 3.0;

   private const string ResourceName = "Mimebex.Engineering.Thermodynamics.Helmholtz.Data.cpa.json";
   private const double NeqSimGasConstant = 8.3144621;
   private const double GasConstant = 8.314462618;

   /// <summary>
   /// The constructor rejects these names whatever the data set holds.
   /// </summary>
   private static readonly string[] Unparameterised = ["ethanol", "ammonia"];
   /// <summary>
   /// Lazy's default mode loads the data once, thread-safely, on first access.
   /// </summary>
   private static readonly Lazy<CpaData> Data = new(Load);
   private static int s_nextModel;
   /// <summary>
   /// Thread-static fields start null on each thread, hence the null checks before use.
   /// </summary>
   [ThreadStatic] private static Scratch? t_scratch;
   [ThreadStatic] private static PhysicalMixture? t_physical;
   [ThreadStatic] private static HeldBondFactors? t_bondFactors;
   [ThreadStatic] private static SiteFractionSolve[]? t_siteFractions;
   /// <summary>
   /// Index of the slot HoldSiteFractions writes next; it toggles between 0 and 1.
   /// </summary>
   [ThreadStatic] private static int t_nextSiteFractions;

   /// <summary>
   /// Full computes everything, Density drops temperature terms, and Composition skips the Hessian
   /// solves but fills dAlphaDx.
   /// </summary>
   private enum Terms { Full, Density, Composition }
}
