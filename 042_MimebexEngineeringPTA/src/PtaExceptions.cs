namespace Mimebex.Engineering.PTA;

/// <summary>
/// A catalog was asked for a strategy (reservoir model, well model, boundary, geometry) by a name
/// it does not register.
/// </summary>
public sealed class UnknownStrategyException : ArgumentException
{
    public UnknownStrategyException(string kind, string name)
        : base($"Unknown {kind} '{name}'.", kind)
    {
        Kind = kind;
        Name = name;
    }

    /// <summary>What was looked up, e.g. "boundary" or "wellModel".</summary>
    public string Kind { get; }

    /// <summary>The name that is not registered.</summary>
    public string Name { get; }
}

/// <summary>
/// An image-well sum would need more terms than its budget allows at the requested argument, so it
/// is refused before any term is summed rather than left to run unbounded.
/// </summary>
public sealed class ImageBudgetExceededException : ArgumentOutOfRangeException
{
    public ImageBudgetExceededException(string paramName, double required, int budget)
        : base(paramName, $"The image sum needs an image index of {required}, above the budget of {budget}.")
    {
        Required = required;
        Budget = budget;
    }

    private ImageBudgetExceededException(string paramName, double required, int budget, string message)
        : base(paramName, message)
    {
        Required = required;
        Budget = budget;
    }

    /// <summary>The index or work the sum would have needed.</summary>
    public double Required { get; }

    /// <summary>The most the sum is allowed.</summary>
    public int Budget { get; }

    /// <summary>Refusal stated as estimated evaluation work rather than an image index.</summary>
    public static ImageBudgetExceededException ForWorkBudget(string paramName, double work, int budget)
        => new(paramName, work, budget,
            $"The image sum would take an estimated {work} evaluations, above the budget of {budget}.");
}
