/*
 * Collects ribbon group, menu and button registrations in three lists and replays them onto a
 * RibbonCustomUI when ApplyTo runs. The Add methods validate their arguments, record a
 * registration and return the builder so calls can be chained; no ribbon is changed until ApplyTo.
 * ApplyTo applies all groups, then all menus, then all buttons, each in the order they were
 * registered, so menus and buttons can target groups added by this same builder. A missing tab or
 * group is logged and skipped, and an unresolved reference id makes the item be appended instead.
 */
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
///   Implementation of <see cref="IRibbonBuilder"/> that collects ribbon customizations.
/// </summary>
public class RibbonBuilder : IRibbonBuilder
{
  private readonly ILogger<RibbonBuilder>? _logger;
  /// <summary>
  /// Each list keeps registration order, which is the order ApplyTo uses; duplicates are not
  /// rejected, so registering the same group twice inserts it twice.
  /// </summary>
  private readonly List<GroupRegistration> _groupRegistrations = [];
  private readonly List<ButtonRegistration> _buttonRegistrations = [];
  private readonly List<MenuRegistration> _menuRegistrations = [];

  /// <summary>
  ///   Initializes a new instance of <see cref="RibbonBuilder"/>.
  /// </summary>
  /// <param name="logger">Optional logger for diagnostics.</param>
  public RibbonBuilder(ILogger<RibbonBuilder>? logger = null)
  {
    _logger = logger;
  }

  /// <inheritdoc />
  public IRibbonBuilder AddGroupToTab(
    string tabId,
    RibbonGroup group,
    RibbonPosition position = RibbonPosition.AtEnd,
    string? referenceGroupId = null)
  {
    ArgumentException.ThrowIfNullOrEmpty(tabId);
    ArgumentNullException.ThrowIfNull(group);

    // Only Before and After read referenceGroupId; AtStart and AtEnd ignore it.
    if (position is RibbonPosition.Before or RibbonPosition.After)
    {
      if (string.IsNullOrEmpty(referenceGroupId))
      {
        throw new ArgumentException(
          $"Reference group ID is required when using position {position}",
          nameof(referenceGroupId));
      }
    }

    _groupRegistrations.Add(new GroupRegistration(tabId, group, position, referenceGroupId));
    _logger?.LogDebug("Registered group {GroupId} for tab {TabId}", group.Id, tabId);

    return this;
  }

  /// <inheritdoc />
  public IRibbonBuilder AddButtonToGroup(
    string groupId,
    RibbonButton button,
    RibbonPosition position = RibbonPosition.AtEnd,
    string? referenceButtonId = null)
  {
    ArgumentException.ThrowIfNullOrEmpty(groupId);
    ArgumentNullException.ThrowIfNull(button);

    // No reference check is made here, so Before or After with a null id finds no matching item in
    // InsertRibbonItem and the button is appended.
    _buttonRegistrations.Add(new ButtonRegistration(groupId, button, position, referenceButtonId));
    _logger?.LogDebug("Registered button {ButtonId} for group {GroupId}", button.Id, groupId);

    return this;
  }

  /// <inheritdoc />
  public IRibbonBuilder AddMenuToGroup(
    string groupId,
    RibbonMenu menu,
    RibbonPosition position = RibbonPosition.AtEnd,
    string? referenceItemId = null)
  {
    ArgumentException.ThrowIfNullOrEmpty(groupId);
    ArgumentNullException.ThrowIfNull(menu);

    _menuRegistrations.Add(new MenuRegistration(groupId, menu, position, referenceItemId));
    _logger?.LogDebug("Registered menu {MenuId} for group {GroupId}", menu.Id, groupId);

    return this;
  }

  /// <summary>
  ///   Gets whether any customizations have been registered.
  /// </summary>
  public bool HasRegistrations =>
    _groupRegistrations.Count > 0 ||
    _buttonRegistrations.Count > 0 ||
    _menuRegistrations.Count > 0;

  /// <summary>
  ///   Applies all registered customizations to the given ribbon.
  /// </summary>
  /// <param name="customUI">The ribbon to modify.</param>
  public void ApplyTo(RibbonCustomUI customUI)
  {
    // The registration lists are never cleared, so calling ApplyTo twice on the same ribbon
    // inserts every item a second time.
    ArgumentNullException.ThrowIfNull(customUI);

    // Apply groups first (they need to exist before buttons can be added)
    foreach (var registration in _groupRegistrations)
    {
      ApplyGroupRegistration(customUI, registration);
    }

    // Apply menus (they are items within groups)
    foreach (var registration in _menuRegistrations)
    {
      // Because buttons are applied after menus, a later AtStart wins the first slot: with items
      // [A], a menu AtStart gives [M, A], then a button AtStart gives [B, M, A].
      ApplyMenuRegistration(customUI, registration);
    }

    // Apply buttons (may be added to existing or newly added groups)
    foreach (var registration in _buttonRegistrations)
    {
      ApplyButtonRegistration(customUI, registration);
    }

    // These are registration counts, so entries skipped for a missing tab or group are still
    // counted.
    _logger?.LogDebug(
      "Applied {GroupCount} groups, {ButtonCount} buttons, {MenuCount} menus to ribbon",
      _groupRegistrations.Count,
      _buttonRegistrations.Count,
      _menuRegistrations.Count);
  }

  private void ApplyGroupRegistration(RibbonCustomUI customUI, GroupRegistration registration)
  {
    // Only the first tab with a matching id receives the group; ids are compared with ordinal
    // string equality.
    var tab = customUI.Tabs.FirstOrDefault(t => t.Id == registration.TabId);
    if (tab is null)
    {
      _logger?.LogWarning("Tab {TabId} not found for group {GroupId}, skipping",
        registration.TabId, registration.Group.Id);
      return;
    }

    InsertItem(
      tab.Groups,
      registration.Group,
      registration.Position,
      registration.ReferenceGroupId,
      g => g.Id);
  }

  private void ApplyButtonRegistration(RibbonCustomUI customUI, ButtonRegistration registration)
  {
    // FindGroup also sees groups inserted earlier in this ApplyTo, since groups are applied before
    // buttons.
    var group = FindGroup(customUI, registration.GroupId);
    if (group is null)
    {
      _logger?.LogWarning("Group {GroupId} not found for button {ButtonId}, skipping",
        registration.GroupId, registration.Button.Id);
      return;
    }

    InsertRibbonItem(group.Items,
      registration.Button,
      registration.Position,
      registration.ReferenceItemId);
  }

  private void ApplyMenuRegistration(RibbonCustomUI customUI, MenuRegistration registration)
  {
    var group = FindGroup(customUI, registration.GroupId);
    if (group is null)
    {
      _logger?.LogWarning("Group {GroupId} not found for menu {MenuId}, skipping",
        registration.GroupId, registration.Menu.Id);
      return;
    }

    InsertRibbonItem(group.Items,
      registration.Menu,
      registration.Position,
      registration.ReferenceItemId);
  }

  /// <summary>
  /// Scans tabs in order and returns the first group whose id matches, so a group id repeated
  /// across tabs always resolves to the one in the earliest tab.
  /// </summary>
  private static RibbonGroup? FindGroup(RibbonCustomUI customUI, string groupId)
  {
    foreach (var tab in customUI.Tabs)
    {
      var group = tab.Groups.FirstOrDefault(g => g.Id == groupId);
      if (group is not null)
      {
        return group;
      }
    }
    return null;
  }

  /// <summary>
  /// Places newItem by position, using idSelector to read each item's id when resolving a
  /// reference. Example for After: groups [g1, g2, g3] with reference g2 gives FindIndex 1, insert
  /// at 2, result [g1, g2, new, g3]. Only the first match is used, and a reference that is missing
  /// or null appends the item at the end.
  /// </summary>
  private static void InsertItem<T>(
    List<T> items,
    T newItem,
    RibbonPosition position, string? referenceId,
    Func<T, string> idSelector)
  {
    switch (position)
    {
    case RibbonPosition.AtStart:
      items.Insert(0, newItem);
      break;

    case RibbonPosition.AtEnd:
      items.Add(newItem);
      break;

    case RibbonPosition.Before:
      var beforeIndex = items.FindIndex(i => idSelector(i) == referenceId);
      if (beforeIndex >= 0)
      {
        items.Insert(beforeIndex, newItem);
      }
      else
      {
        items.Add(newItem);
      }
      break;

    case RibbonPosition.After:
      var afterIndex = items.FindIndex(i => idSelector(i) == referenceId);
      if (afterIndex >= 0)
      {
        items.Insert(afterIndex + 1, newItem);
      }
      else
      {
        items.Add(newItem);
      }
      break;

    default:
      items.Add(newItem);
      break;
    }
  }

  /// <summary>
  /// Follows the same placement rules as InsertItem but reads ids straight from IRibbonItem.Id;
  /// AtEnd has no case of its own and is handled by default.
  /// </summary>
  private static void InsertRibbonItem(
    List<IRibbonItem> items,
    IRibbonItem newItem,
    RibbonPosition position,
    string? referenceItemId = null)
  {
    switch (position)
    {
    case RibbonPosition.AtStart:
      items.Insert(0, newItem);
      break;

    case RibbonPosition.Before:
      var beforeIndex = items.FindIndex(i => i.Id == referenceItemId);
      if (beforeIndex >= 0)
      {
        items.Insert(beforeIndex, newItem);
      }
      else
      {
        items.Add(newItem);
      }
      break;

    case RibbonPosition.After:
      var afterIndex = items.FindIndex(i => i.Id == referenceItemId);
      if (afterIndex >= 0)
      {
        items.Insert(afterIndex + 1, newItem);
      }
      else
      {
        items.Add(newItem);
      }
      break;


    // Covers AtEnd and any enum value not listed above, which both append.
    default:
      items.Add(newItem);
      break;
    }
  }

  #region Internal Types

  /// <summary>
  /// Each record captures the arguments of one Add call unchanged until ApplyTo replays it.
  /// </summary>
  private sealed record GroupRegistration(
    string TabId, RibbonGroup Group,
    RibbonPosition Position, string? ReferenceGroupId);

  private sealed record ButtonRegistration(
    string GroupId, RibbonButton Button,
    RibbonPosition Position, string? ReferenceItemId);

  private sealed record MenuRegistration(
    string GroupId, RibbonMenu Menu,
    RibbonPosition Position, string? ReferenceItemId);

  #endregion
}
