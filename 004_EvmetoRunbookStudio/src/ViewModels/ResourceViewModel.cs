/*
 * Base class for nodes in a resource tree. Each node has a required name, bindable state such as
 * order, selection, expansion, visibility and sync status, and a message service. Children is
 * empty by default, so Expand and Collapse recurse only through subclasses that supply children.
 * ShowTaskScreen asks the overridable CreateTaskScreen for a screen and activates it through the
 * message service. The protected Show helpers pass errors, info and questions on to that same
 * service.
 */
using System;
using System.Collections.ObjectModel;
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels;

public abstract class ResourceViewModel : ReactiveObject
{
    private int _order;
    private bool _isEnabled;
    private bool _isExpanded;
    private bool _isSelected;
    private bool _isVisible;
    private string _name;
    private SyncStatus _syncStatus;
    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    private string _statusMessage = string.Empty;

    protected ResourceViewModel(string name, IMessageService messageService)
    {
        // The constructor rejects a null or empty name, but the Name setter does no such check.
        Name = Ensure.String.IsNotNullOrEmpty(name, nameof(name));
        MessageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));
        // IsVisible starts true, while the other flags start false and Order starts at 0.
        IsVisible = true;
    }

    /// <summary>
    /// Leaf nodes share this empty collection, so recursive walks stop at them.
    /// </summary>
    public virtual ReadOnlyObservableCollection<ResourceViewModel> Children => ReadOnlyObservableCollection<ResourceViewModel>.Empty;

    protected IMessageService MessageService { get; }

    public int Order
    {
        get => _order;
        set => this.RaiseAndSetIfChanged(ref _order, value);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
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

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => this.RaiseAndSetIfChanged(ref _statusMessage, value);
    }

    public SyncStatus SyncStatus
    {
        get => _syncStatus;
        set => this.RaiseAndSetIfChanged(ref _syncStatus, value);
    }

    /// <summary>
    /// Marks this node first and then recurses depth-first, so a whole subtree ends up collapsed.
    /// </summary>
    public virtual void Collapse()
    {
        IsExpanded = false;

        foreach (var child in Children)
        {
            child.Collapse();
        }
    }

    /// <summary>
    /// Same walk as Collapse, but it expands every node in the subtree.
    /// </summary>
    public virtual void Expand()
    {
        IsExpanded = true;

        foreach (var child in Children)
        {
            child.Expand();
        }
    }

    /// <summary>
    /// The base implementation ignores the search, so leaves not overriding it never match.
    /// </summary>
    public virtual void Search(string searchText, TextSearchOptions options)
    {
    }

    /// <summary>
    /// A null screen means there is nothing to show. With the base CreateTaskScreen, this method
    /// does nothing.
    /// </summary>
    public virtual void ShowTaskScreen()
    {
        var screen = CreateTaskScreen();
        if (screen is not null)
        {
            MessageService.ActivateTaskScreen(screen);
        }
    }

    public virtual IRunbookStudioScreen CreateTaskScreen()
    {
        return null;
    }

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Shows an error with MessageService
    /// </summary>
    protected void ShowError(string message)
    {
        MessageService.ShowError(message);
    }

    /// <summary>
    /// Shows multiple errors using MessageService
    /// </summary>
    protected void ShowError(IEnumerable<IError> errors)
    {
        MessageService.ShowError(errors);
    }

    /// <summary>
    /// Shows the message of an exception with MessageService
    /// </summary>
    protected void ShowError(Exception error)
    {
        // Throws ArgumentNullException for a null exception before its Message is read.
        ArgumentNullException.ThrowIfNull(error, nameof(error));
        MessageService.ShowError(error.Message);
    }

    /// <summary>
    /// Shows errors with MessageService if the result was a failure
    /// </summary>
    protected void ShowErrorsIfAny(Result result)
    {
        MessageService.ShowErrorsIfAny(result);
    }

    /// <summary>
    /// Shows errors with MessageService if the result was a failure
    /// </summary>
    protected void ShowErrorsIfAny<T>(Result<T> result)
    {
        MessageService.ShowErrorsIfAny(result);
    }

    /// <summary>
    /// Shows the message with MessageService
    /// </summary>
    protected void ShowInfo(string message)
    {
        MessageService.ShowInfo(message);
    }

    /// <summary>
    /// Returns the button result the message service reports for the Yes/No question.
    /// </summary>
    protected System.Windows.MessageBoxResult ShowYesNo(string message)
    {
        return MessageService.ShowYesOrNo(message);
    }

    /// <summary>
    /// Returns the button result the message service reports for the Yes/No/Cancel question.
    /// </summary>
    protected System.Windows.MessageBoxResult ShowYesNoCancel(string message)
    {
        return MessageService.ShowYesNoCancel(message);
    }
}
