using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.ModuleExpress.Abstractions;

/// <summary>
/// The menu items offered to a tool view model. Its view model names it only to pass it on.
/// </summary>
public interface IMenuItems
{
}

/// <summary>
/// The user's preferences offered to a tool view model. Its view model names it only to pass it on.
/// </summary>
public interface IPreferences
{
}

/// <summary>
/// The program's menu items and preferences for a tool view model: it offers none of either yet.
/// </summary>
public sealed class ToolOptions : IMenuItems, IPreferences
{
}

/// <summary>
/// Base of a tool view model whose section can be expanded and collapsed. The view calls
/// <see cref="OnLoaded"/> once it has loaded.
/// </summary>
public abstract partial class ViewModelBase : ToolViewModelBase
{
    // The Tools pane stamps the tool's id and title on the view model when it hosts it.
    protected ViewModelBase(IMenuItems menuItems, IPreferences preferences, ILogger logger)
        : base(string.Empty, string.Empty)
    {
    }

    [ObservableProperty]
    private bool _isExpanded;

    public virtual void OnLoaded()
    {
    }
}
