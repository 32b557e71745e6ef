using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;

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
/// Base of a tool view model whose section can be expanded and collapsed. The view calls
/// <see cref="OnLoaded"/> once it has loaded.
/// </summary>
public abstract partial class ViewModelBase : ObservableObject
{
    protected ViewModelBase(IMenuItems menuItems, IPreferences preferences, ILogger logger)
    {
    }

    [ObservableProperty]
    private bool _isExpanded;

    public virtual void OnLoaded()
    {
    }
}
