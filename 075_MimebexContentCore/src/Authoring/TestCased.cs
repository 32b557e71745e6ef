namespace Mimebex.Content.Core.Authoring;

/// <summary>
/// Returns the test cases of an item, or an empty list if it has none.
/// </summary>
public static class TestCased
{
    /// <summary>
    /// A null item, an item not implementing ITestCased, or a null TestCases list all yield an
    /// empty list.
    /// </summary>
    public static IReadOnlyList<ContentTestCase> Of(object item) =>
        (item as ITestCased)?.TestCases ?? [];
}
