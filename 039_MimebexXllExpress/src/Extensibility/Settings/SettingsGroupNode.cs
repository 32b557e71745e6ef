using System.Collections.Generic;

namespace Mimebex.XllExpress.Extensibility.Settings;

/// <summary>
/// A grouping node in the settings navigation tree. Each instance wraps a
/// <see cref="SettingsPanelBase.Group"/> name plus the panels that share it, sorted by
/// <see cref="SettingsPanelBase.Order"/> within the group.
/// </summary>
public class SettingsGroupNode
{
    /// <summary>
    /// Children are stored as given, so sorting by Order is the caller's job, as BuildGroups does.
    /// Groups start expanded.
    /// </summary>
    public SettingsGroupNode(string name, IReadOnlyList<SettingsPanelBase> children)
    {
        Name = name;
        Children = children;
    }

    public string Name { get; }
    public IReadOnlyList<SettingsPanelBase> Children { get; }

    /// <summary>UI-only expansion state.</summary>
    public bool IsExpanded { get; set; } = true;
}
