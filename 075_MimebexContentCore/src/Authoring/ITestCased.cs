namespace Mimebex.Content.Core.Authoring;

/// <summary>
/// Provides test case metadata.
/// </summary>
public interface ITestCased
{
    /// <summary>
    /// For items of unknown type, TestCased.Of reads this and turns a missing list into an empty
    /// one.
    /// </summary>
    IReadOnlyList<ContentTestCase> TestCases { get; }
}
