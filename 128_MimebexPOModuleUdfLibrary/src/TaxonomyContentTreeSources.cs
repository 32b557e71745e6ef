using Microsoft.Extensions.Logging;
using Mimebex.Taxonomy;
using Mimebex.XllExpress.Module.Blueprints.Contracts;
using Mimebex.XllExpress.Module.Functions.Contracts;
using Mimebex.XllExpress.Module.Lambdas.Contracts;

namespace Mimebex.PO.Module.Udf.Library;

/// <summary>
/// Builds what the calculations dependencies serve from the host's own catalog,
/// placed on the skeleton the taxonomy supplies.
/// </summary>
/// <remarks>
/// Each source reaches the tree-source contract its module package already declares,
/// and depends on <c>Mimebex.Taxonomy</c> and the module contracts, never on a host.
/// </remarks>
public sealed class TaxonomyFunctionTreeSource
    : TaxonomyContentTreeSource, IFunctionTreeSource
{
    /// <summary>
    /// The typed logger gives a per-class log category when the container supplies one; without
    /// one, the base falls back to a null logger.
    /// </summary>
    public TaxonomyFunctionTreeSource(
        ITaxonomyRepository taxonomy,
        ILogger<TaxonomyFunctionTreeSource>? logger = null)
        : base(taxonomy, logger) { }

    /// <summary>
    /// This selects the only kind of taxonomy item the base indexes; placements of other kinds are
    /// ignored by this source.
    /// </summary>
    protected override TaxonomyItemKind Kind => TaxonomyItemKind.Function;
}

/// <summary>
/// The blueprint catalog by taxonomy. A sibling of
/// <see cref="TaxonomyFunctionTreeSource"/>.
/// </summary>
public sealed class TaxonomyBlueprintTreeSource
    : TaxonomyContentTreeSource, IBlueprintTreeSource
{
    /// <summary>
    /// Same shape as the function source; only Kind and the declared contract differ.
    /// </summary>
    public TaxonomyBlueprintTreeSource(
        ITaxonomyRepository taxonomy,
        ILogger<TaxonomyBlueprintTreeSource>? logger = null)
        : base(taxonomy, logger) { }

    protected override TaxonomyItemKind Kind => TaxonomyItemKind.Blueprint;
}

/// <summary>
/// The lambda catalog by taxonomy.
/// </summary>
public sealed class TaxonomyLambdaTreeSource
    : TaxonomyContentTreeSource, ILambdaTreeSource
{
    public TaxonomyLambdaTreeSource(
        ITaxonomyRepository taxonomy,
        ILogger<TaxonomyLambdaTreeSource>? logger = null)
        : base(taxonomy, logger) { }

    /// <summary>
    /// Lambda placements only. An id placed as another kind does not appear in this tree.
    /// </summary>
    protected override TaxonomyItemKind Kind => TaxonomyItemKind.Lambda;
}
