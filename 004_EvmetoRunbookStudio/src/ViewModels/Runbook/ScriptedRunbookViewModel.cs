using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using EnsureThat;
using FluentValidation.Results;
using Infragistics.Documents;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using static Evmeto.RunbookStudio.Shared.Constants;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators;
using Evmeto.RunbookStudio.Validators.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

/// <summary>
/// Represents data and functionality to bind to a <see cref="IScriptedRunbookView" />
/// </summary>
public sealed class ScriptedRunbookViewModel : RunbookViewModelBase, IScriptedRunbookViewModel
{
    /// <summary>
    /// Holds the validator that is run against a <see cref="IScriptedRunbook" />
    /// when a user's requests it
    /// </summary>
    private static readonly ScriptedRunbookValidator Validator = new ScriptedRunbookValidator();

    private readonly ILicenseService _licenseService;
    private readonly IDisposable _cleanUp;
    private int _selectionLength;
    private int _selectionStart;
    private IScriptedRunbookView _scriptedRunbookView;

    public ScriptedRunbookViewModel(
        IScriptedRunbook runbook,
        IAutomationRunbookService runbookService,
        IAzureService azureService,
        IDialogService dialogService,
        IDiscoveryService discoveryService,
        IDocumentManager documentManager,
        IFileService fileService,
        ILicenseService licenseService,
        IMessageService messageService,
        IRunbookSerializer runbookSerializer,
        IViewModelFactory viewModelFactory) : base(runbook, runbookService, azureService, dialogService,
        discoveryService, documentManager, fileService, messageService, runbookSerializer, viewModelFactory)
    {
        _licenseService = licenseService;
            
        // The editor shows this document; edits reach the runbook only through OnTextChanged, so
        // Runbook.Script lags the editor until the throttle fires.
        Script = new TextDocument();
        Script.InitializeText(runbook.Script);

        Copy = ReactiveCommand.Create(OnCopy);
        Cut = ReactiveCommand.Create(OnCut);
        Delete = ReactiveCommand.Create(OnDelete);
        Paste = ReactiveCommand.Create(OnPaste);
        // Zoom is reset to a factor of 1 (100%), within the 0.5 to 4 range set below.
        ScaleToFit = ReactiveCommand.Create<Unit>(_ => ZoomLevel = 1d);
        SelectAll = ReactiveCommand.Create(OnSelectAll);

        MaxZoomLevel = 4d;
        MinZoomLevel = 0.5;

        // The title gains a trailing "*" while IsChanged is true, e.g. "Backup" becomes "Backup*".
        this.WhenAnyValue(x => x.RunbookName, x => x.IsChanged, FormatDisplayName)
            .BindTo(this, x => x.DisplayName);

        // Disposed in Dispose, which detaches the TextChanged handler; throttling means a burst of
        // keystrokes produces a single sync and change mark.
        _cleanUp = Observable
            .FromEventPattern<TextChangedEventArgs>(
                handler => Script.TextChanged += handler,
                handler => Script.TextChanged -= handler)
            .ThrottleUserInput()
            .Subscribe(_ => OnTextChanged());
    }

    /// <summary>
    /// Gets the underlying <see cref="IScriptedRunbook" />
    /// </summary>
    public IScriptedRunbook Runbook => (IScriptedRunbook)base.Runbook;

    /// <summary>
    /// Gets or sets the currently selected Length of the <see cref="Script" />
    /// </summary>
    [NoChangeTracking]
    public int SelectionLength
    {
        get => _selectionLength;
        set => this.RaiseAndSetIfChanged(ref _selectionLength, value);
    }

    /// <summary>
    /// Gets or sets the currently selected Start index of the <see cref="Script" />
    /// </summary>
    [NoChangeTracking]
    public int SelectionStart
    {
        get => _selectionStart;
        set => this.RaiseAndSetIfChanged(ref _selectionStart, value);
    }

    internal IScriptedRunbookView View
    {
        get => _scriptedRunbookView;
        set => this.RaiseAndSetIfChanged(ref _scriptedRunbookView, value);
    }

    public override ReactiveCommand<Unit, Unit> Paste { get; }

    /// <summary>
    /// Only clears the flag; the script text is left as it is.
    /// </summary>
    public override void AcceptChanges()
    {
        IsChanged = false;
    }

    /// <summary>
    /// Gets the command that performs a copy operation from the <see cref="Script" />
    /// </summary>
    public override ReactiveCommand<Unit, Unit> Copy { get; }

    /// <summary>
    /// Gets the command that performs a cut operation on the <see cref="Script" />
    /// </summary>
    public override ReactiveCommand<Unit, Unit> Cut { get; }

    /// <summary>
    /// Gets the command that deletes text from the <see cref="Script" />
    /// </summary>
    public override ReactiveCommand<Unit, Unit> Delete { get; }

    /// <summary>
    /// Gets the command that sets the zoom level to 100
    /// </summary>
    public override ReactiveCommand<Unit, Unit> ScaleToFit { get; }
    
    /// <summary>
    /// Gets the command that selects all of the text in the script
    /// </summary>
    public override ReactiveCommand<Unit, Unit> SelectAll { get; }

    /// <summary>
    /// Scripted runbooks have no activity surface, so added activities are ignored.
    /// </summary>
    public override void AddNewActivity(Activity activity)
    {
        // No implementation in the view model
    }

    /// <summary>
    /// Gets or sets the <see cref="Script" />
    /// </summary>
    public TextDocument Script { get; set; }

    public override IRunbookStudioScreen CreateTaskScreen()
    {
        return ViewModelFactory.CreateTaskViewModel(this);
    }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// A new validator is built on each call because it depends on the injected Azure and license
    /// services, unlike the shared static Validator.
    /// </summary>
    protected override ValidationResult GetUploadValidationResult()
    {
        var uploadValidator = new UploadScriptedRunbookValidator(AzureService, _licenseService);
        return uploadValidator.Validate(Runbook);
    }

    /// <summary>
    /// Uploads the editor text directly, so text typed inside the throttle window is included even
    /// before Runbook.Script is updated.
    /// </summary>
    protected override Task<string> GetRunbookDraftContent()
    {
        return Task.FromResult(Script.CurrentSnapshot.GetText());
    }

    protected override void OnReload()
    {
        // History is cleared first so undo cannot step back into the text that is about to be
        // replaced.
        Script.ClearUndoRedoHistory(true);
        // Clearing and re-initializing raises TextChanged, so a reload is followed by a throttled
        // sync that marks the runbook changed again.
        Script.Delete(); 
        Script.InitializeText(Runbook.Script);
    }

    protected override void OnValidate()
    {
        ValidationResult = Validator.Validate(Runbook);
    }
        
    private static string FormatDisplayName(string runbookName, bool isChanged)
    {
        return isChanged
            ? $"{runbookName}*"
            : runbookName;
    }

    private void OnCopy()
    {
        // SelectionStart and SelectionLength come from the view binding; a zero length copies an
        // empty string.
        var text = Script.CurrentSnapshot.GetText(SelectionStart, SelectionLength);
        Clipboard.SetText(text);
    }
        
    private void OnCut()
    {
        var text = Script.CurrentSnapshot.GetText(SelectionStart, SelectionLength);
        Clipboard.SetText(text);
        // Text goes to the clipboard before it is removed, so a clipboard failure leaves the
        // script unchanged.
        Script.Delete(SelectionStart, SelectionLength);
    }

    private void OnDelete()
    {
        Script.Delete(SelectionStart, SelectionLength);
    }

    private void OnPaste()
    {
        var text = Clipboard.GetText();
        // With no selection this inserts the text at SelectionStart.
        Script.Replace(text, SelectionStart, SelectionLength);
    }
        
    private void OnSelectAll()
    {
        // Does nothing until a view has been attached.
        View?.SelectAll();
    }

    private void OnTextChanged()
    {
        // The runbook copy is refreshed before marking changed, so anything that reacts to the
        // change reads the current text.
        Runbook.Script = Script.CurrentSnapshot.GetText();
        MarkChanged(true);
    }
}
