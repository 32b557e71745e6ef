namespace Mimebex.Content.Core.Authoring;

/// <summary>
/// Provides an explicit target name.
/// </summary>
public interface ITargetNamed
{
    /// <summary>
    /// Items that don't implement this interface carry no explicit target name.
    /// </summary>
    string TargetName { get; }
}
