using Mimebex.Excel.Blueprints.Core.Canonical;

namespace Mimebex.Excel.Blueprints.Core.Dtos;

/// <summary>
/// Represents a package of blueprints.
/// </summary>
public record ExcelBlueprintPackage(
	string Hash,
	string CreatedAt,
	IReadOnlyList<ExcelBlueprint> Blueprints,
	IReadOnlyList<string> Categories,
	IReadOnlyList<string> Tags);

/// <summary>
/// Represents the version information of a blueprint package.
/// </summary>
/// <param name="Hash">The hash of the blueprint package.</param>
/// <param name="Count">The count of the blueprints in the package.</param>
/// <param name="LastModified">The last modified timestamp of the blueprint package.</param>
public record BlueprintPackageVersion(string Hash, int Count, string LastModified);
