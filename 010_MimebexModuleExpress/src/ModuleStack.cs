namespace Mimebex.ModuleExpress;

/// <summary>
/// Represents the business stack/category that a module belongs to.
/// Used for organizing modules by their functional role in the application.
/// </summary>
public enum ModuleStack
{
    /// <summary>
    /// No specific stack assigned.
    /// </summary>
    None = 0,

    /// <summary>
    /// Core infrastructure module (Shared, Security, Gateway, Dashboard).
    /// </summary>
    Core = 1,

    /// <summary>
    /// Agentic/AI-related module (Agent, CodeGenerator).
    /// </summary>
    Agentic = 2,

    /// <summary>
    /// Deliverable/output module (Deploy, Notify, Monitor, Silence).
    /// </summary>
    Deliverables = 3,

    /// <summary>
    /// Domain-specific module (Public, Recipes).
    /// </summary>
    Domain = 4
}
