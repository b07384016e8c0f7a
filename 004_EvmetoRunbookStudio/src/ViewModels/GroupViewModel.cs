using System.Windows.Media;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using Evmeto.RunbookStudio.Helpers;

namespace Evmeto.RunbookStudio.ViewModels;

/// <summary>
/// Base class for a design surface which shows collections of automation objects, for example
/// a recent file list, a source control changes view, a collection of tasks.
/// </summary>
public abstract class GroupViewModel : ViewModelBase
{
    private string _displayName;
    private ImageSource? _icon;
    private bool _isSelected;
    private bool _isVisible;

    /// <summary>
    /// A null display name becomes an empty string, and new groups start visible.
    /// </summary>
    protected GroupViewModel(IMessageService messageService, string? displayName = null)
        : base(messageService)
    {
        DisplayName = displayName ?? string.Empty;
        IsVisible = true;
    }

    /// <summary>
    /// Excluded from change tracking because the caption is often rewritten at runtime.
    /// </summary>
    [NoChangeTracking]
    public string DisplayName
    {
        get => _displayName;
        set => this.RaiseAndSetIfChanged(ref _displayName, value);
    }

    public ImageSource? Icon
    {
        get => _icon;
        set => this.RaiseAndSetIfChanged(ref _icon, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public override string ToString() => DisplayName;
}
