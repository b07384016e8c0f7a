using System.Reflection;
using System.Windows;
using System.Windows.Media;
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
///     The ViewModel for classes inheriting from the RunbookElement model
/// </summary>
public abstract class RunbookElementViewModelBase : ReactiveObject, IRunbookElementViewModel
{
    /// <summary>
    /// Holds the validation subscriptions, which are released only through Dispose(true).
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();
    private readonly ObservableAsPropertyHelper<bool> _isValid;
    private readonly IMessageService _messageService;
    private readonly ObservableAsPropertyHelper<ValidationResult> _validationResult;

    private bool _isChanged;
    private int _selectedGroupIndex;
    private string _description;
    private bool _isEnabled;
    private bool _isLoaded;
    private string _label;
    private Color? _StrokeColor;

    /// <summary>
    ///     Create a new <see cref="RunbookElementViewModelBase" />
    /// </summary>
    protected RunbookElementViewModelBase(IGraphicalRunbookViewModel runbook, RunbookElement model, IMessageService messageService)
    {
        EnsureArg.IsNotNull(runbook, nameof(runbook));
        Model = EnsureArg.IsNotNull(model, nameof(model));
        _messageService = EnsureArg.IsNotNull(messageService, nameof(messageService));

        Runbook = runbook;

        Label = model.Name;
        Description = model.Description;
        IsEnabled = model.IsEnabled;
        // The "as Color?" cast yields null if the converter returns anything other than a Color,
        // leaving the element with no custom colour.
        StrokeColor = string.IsNullOrEmpty(model.StrokeColor) ? null : ColorConverter.ConvertFromString(model.StrokeColor) as Color?;

        Refresh = ReactiveCommand.CreateFromTask(OnRefresh);
        Remove = ReactiveCommand.Create(OnRemove);

        // Skip(1) drops the value WhenAnyValue emits on subscription, so copying the model's own
        // values into these properties above is not written back to the model.
        this.WhenAnyValue(x => x.Label).Skip(1).BindTo(Model, x => x.Name);
        this.WhenAnyValue(x => x.Label).Skip(1).BindTo(Model, x => x.Name);
        this.WhenAnyValue(x => x.Description).Skip(1).BindTo(Model, x => x.Description);
        // A null colour maps through Nullable ToString to an empty string, so clearing the colour
        // stores an empty string on the model rather than null.
        this.WhenAnyValue(x => x.StrokeColor).Skip(1)
            .Select<Color?,string>(x => x.ToString())
            .BindTo(Model, x => x.StrokeColor);
        this.WhenAnyValue(x => x.IsEnabled).Skip(1).BindTo(Model, x => x.IsEnabled);

        // Only properties without NoChangeTracking mark the element as changed, so IsChanged,
        // IsLoaded, SelectedGroupIndex and the validation results cannot re-trigger MarkChanged
        // through this subscription. Throttling groups rapid edits into a single MarkChanged call.
        Changed
            .Where(x => IsTracked(x.PropertyName))
            .ThrottleUserInput()
            .Subscribe(_ => MarkChanged());

        // The runbook's result is narrowed to this element through WithState(Model). The empty
        // starting result counts as valid until the first result arrives on the main thread.
        _validationResult = this
            .WhenAnyValue(x => x.Runbook.ValidationResult)
            .Select(x => x.WithState(Model))
            .StartWith(new ValidationResult())                                  //Run this async so it doesn't block activity creation
            .ToProperty(this, x => x.ValidationResult, scheduler:RxSchedulers.MainThreadScheduler)
            .DisposeWith(_cleanUp);

         // A null result counts as valid, and IsValid starts as true until a value arrives.
         _isValid = this.WhenAnyValue(x => x.ValidationResult)
            .Select(x => x?.IsValid ?? true)
            .ToProperty(this, x => x.IsValid, true, RxSchedulers.MainThreadScheduler)
            .DisposeWith(_cleanUp);
    }

    /// <summary>
    ///     Accepts the outstanding changes, marking the activity as unchanged
    /// </summary>
    public virtual void AcceptChanges()
    {
        this.IsChanged = false;
    }

    /// <summary>
    ///     Indicates that the activity has unsaved changes
    /// </summary>
    [NoChangeTracking]
    public bool IsChanged
    {
        get => _isChanged;
        set => this.RaiseAndSetIfChanged(ref _isChanged, value);
    }

    /// <summary>
    ///     Release the resources held by this activity
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Get the underlying <see cref="RunbookElement" /> that describes this activity or graph element
    /// </summary>
    public RunbookElement Model { get; }

    /// <summary>
    ///     Indicates that the properties of this activity are valid or not
    /// </summary>
    [NoChangeTracking]
    public ValidationResult ValidationResult => _validationResult.Value;

    /// <summary>
    ///     Indicates the index within the list of runbook diagram nodes that this activity belongs to
    /// </summary>
    [NoChangeTracking]
    public int SelectedGroupIndex
    {
        get => _selectedGroupIndex;
        set => this.RaiseAndSetIfChanged(ref _selectedGroupIndex, value);
    }

    /// <summary>
    ///     Tell an activity that an activity has changed its name. This is an optimisation only
    /// </summary>
    public virtual void ActivityNameChanged(string oldName, string newName)
    {
    }

    /// <summary>
    ///     Gets the description tooltip text that is part of the activity editor
    /// </summary>
    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    /// <summary>
    ///     Implement the actual refresh
    /// </summary>
    public virtual async Task<Unit> DoRefresh()
    {
        return await Task.FromResult(Unit.Default);
    }

    /// <summary>
    ///     Gets the id of the activity
    /// </summary>
    public string Id => Model.Id;

    /// <summary>
    ///     Gets an indication of whether this activity is enabled or not
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }

    /// <summary>
    ///     Gets an indication of whether a runbook supports Exception Handling or not
    /// </summary>
    public bool IsExceptionHandlingSupported => Runbook.IsExceptionHandlingSupported;

    /// <summary>
    ///     Gets a value indicating whether the activity has been loaded from an underlying data source or not
    /// </summary>
    [NoChangeTracking]
    public bool IsLoaded
    {
        get => _isLoaded;
        set => this.RaiseAndSetIfChanged(ref _isLoaded, value);
    }

    /// <summary>
    ///     Gets a value indicating whether all the properties of the activity are valid or not
    /// </summary>
    [NoChangeTracking]

    public bool IsValid => _isValid.Value;

    /// <summary>
    ///     Gets a short display label that appears on the border of the activity editor
    /// </summary>
    public string Label
    {
        get => _label;
        set => this.RaiseAndSetIfChanged(ref _label, value);
    }

    /// <summary>
    ///     Marks the activity as changed and prompts the parent runbook to save
    /// </summary>
    public void MarkChanged(bool isChanged = true)
    {
        IsChanged = isChanged;
        Runbook.MarkChanged();
    }

    /// <summary>
    ///     Gets a command that may be bound to refresh any external data the activity requires
    /// </summary>
    public ReactiveCommand<Unit, Unit> Refresh { get; }

    /// <summary>
    ///     Gets a command that removes the activity from the runbook
    /// </summary>
    public ReactiveCommand<Unit, Unit> Remove { get; }

    /// <summary>
    ///     Gets the runbook who owns this activity
    /// </summary>
    public IGraphicalRunbookViewModel Runbook { get; }

    /// <summary>
    ///     Informs the ViewModel that a runbook parameter has changed its name. This is an optimisation only
    /// </summary>
    public virtual void RunbookParameterNameChanged(string oldName, string newName)
    {
    }

    /// <summary>
    ///     Gets the activity's custom colour
    /// </summary>
    public Color? StrokeColor
    {
        get => _StrokeColor;
        set => this.RaiseAndSetIfChanged(ref _StrokeColor, value);
    }

    /// <summary>
    ///     Activates the <see cref="IRunbookStudioScreen" /> associated with this activity
    /// </summary>
    public void ShowTaskScreen()
    {
        var screen = CreateTaskScreen();
        _messageService.ActivateTaskScreen(screen);
    }

    /// <summary>
    ///     Release the resources held by this activity
    /// </summary>
    /// <param name="isDisposing">Indicate whether this activity is disposing or not</param>
    protected virtual void Dispose(bool isDisposing)
    {
        if (isDisposing)
        {
            _cleanUp.Dispose();
        }
    }

    /// <summary>
    ///     Implement creation of the activity's <see cref="IRunbookStudioScreen" />
    /// </summary>
    public abstract IRunbookStudioScreen CreateTaskScreen();

    /// <summary>
    ///     Show a busy indicator that remains until the returned handle is disposed
    /// </summary>
    protected IDisposable ActivateBusyOverlay(string message)
    {
        return _messageService.ActivateBusyOverlay(message);
    }

    /// <summary>
    ///     Implement removal of the activity from the runbook
    /// </summary>
    protected abstract void OnRemove();

    /// <summary>
    ///     Show a message box containing an error message.
    /// </summary>
    /// <param name="exception">The exception on which the error is based</param>
    protected void ShowError(Exception exception)
    {
        _messageService.ShowError(exception);
    }

    /// <summary>
    ///     Show an 'Yes/No' message box
    /// </summary>
    /// <param name="message">The message to be displayed</param>
    /// <returns>The user's response to the message box</returns>
    protected MessageBoxResult ShowYesOrNo(string message)
    {
        return _messageService.ShowYesOrNo(message);
    }

    /// <summary>
    /// Determine whether a given property is tracked (i.e. NoChangeTracking has not been applied)
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    private bool IsTracked(string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            return false;
        }

        var property = GetType().GetProperty(propertyName);

        if (property is null)
        {
            return false;
        }

        return !property.IsAttributeDefined<NoChangeTracking>();
    }

    /// <summary>
    /// Validation is forced and IsLoaded set only after DoRefresh completes, so validation sees the
    /// refreshed data. On success the editing screen is then opened.
    /// </summary>
    private async Task<Unit> OnRefresh()
    {
        try
        {
            await DoRefresh();
            Runbook.ForceValidation();
            IsLoaded = true;

            ShowTaskScreen();
        }
        catch (RunbookStudioException ex)
        {
            ShowError(ex);
            MarkChanged();
        }

        return Unit.Default;
    }
}
