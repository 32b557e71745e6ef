/*
 * Registers a provider built from the embedded V2 blueprint pack reader as the singleton
 * IBlueprintProvider for dependency injection.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Mimebex.Excel.Blueprints.Core;

namespace Mimebex.PO.Blueprints.V2.Resources;

public static class ServiceCollectionExtensions
{
	public static IServiceCollection AddPOBlueprintsV2Packs(this IServiceCollection services)
	{
		// TryAdd leaves any IBlueprintProvider registered earlier in place, and the factory runs
		// only on first resolution.
		services.TryAddSingleton<IBlueprintProvider>(_ => BlueprintV2Pack.Reader.Provider());

		return services;
	}
}
