/*
 * Backs a dialog that imports smart connections from a file. The user picks a zip file through
 * BrowseFilePath and sets a password and a duplicate-handling choice. The base class's save flow
 * then calls DoValidate and DoSave. DoValidate checks this instance with a shared static
 * validator. DoSave passes FilePath, Password and DuplicateBehavior to the connection service in a
 * single call. All three bound properties raise change notifications, so the view and the
 * validator always see current values.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Security;
using System.Reactive;
using System.Threading.Tasks;
using FluentValidation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class ImportSmartConnectionsViewModel : SaveDialogWindowBase
{
    /// <summary>
    /// Static, so one validator instance serves every instance of this dialog; each call passes in
    /// the view model to be checked.
    /// </summary>
    private static readonly RunbookStudio.Validators.ImportSmartConnectionsValidator Validator = new ();

    private DuplicateHandling _duplicateBehavior;
    private string _filePath = string.Empty;
    /// <summary>
    /// Starts as an empty SecureString rather than null.
    /// </summary>
    private SecureString _password = new();

    /// <summary>
    /// Windows file-dialog filter made of display-text and pattern pairs separated by '|', so zip
    /// files are offered first and all files second.
    /// </summary>
    private const string FileFilter = "Zip Files (*.zip)|*.zip|All Files (*.*)|*.*";

    private readonly ISmartConnectionService _connectionService;
    private readonly IDialogService _dialogService;

    public ImportSmartConnectionsViewModel(ISmartConnectionService connectionService,
        IDialogService dialogService,
        IMessageService messageService)
        : base(messageService)
    {
        _connectionService = EnsureThat.Ensure.Any.IsNotNull(connectionService, nameof(connectionService));
        _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

        BrowseFilePath = ReactiveCommand.Create(OnBrowse);
    }

    /// <summary>
    /// Opens the file browse dialog
    /// </summary>
    public ReactiveCommand<Unit, Unit> BrowseFilePath { get; }

    /// <summary>
    /// Behaviour for duplicate connections
    /// </summary>
    public DuplicateHandling DuplicateBehavior
    {
        get => _duplicateBehavior;
        set => this.RaiseAndSetIfChanged(ref _duplicateBehavior, value);
    }

    /// <summary>
    /// Path of the output file
    /// </summary>
    public string FilePath
    {
        get => _filePath;
        set => this.RaiseAndSetIfChanged(ref _filePath, value);
    }

    /// <summary>
    /// Password to save with
    /// </summary>
    public SecureString Password
    {
        get => _password;
        set => this.RaiseAndSetIfChanged(ref _password, value);
    }

    /// <inheritdoc />
    protected override async Task DoSave()
    {
        await _connectionService.ImportConnectionsAsync(FilePath, Password, DuplicateBehavior);
    }

    /// <inheritdoc />
    protected override async Task<FluentValidation.Results.ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    /// <summary>
    /// Open the file dialog to retrieve the path of the file to save to
    /// </summary>
    private void OnBrowse()
    {
        // Opens the dialog at the current FilePath and keeps only the first path returned.
        // FirstOrDefault gives null when no path comes back, and the check below then leaves
        // FilePath unchanged.
        var filePath = _dialogService.ShowOpenFileDialog(FilePath, false, FileFilter)
            .FirstOrDefault();

        if (!string.IsNullOrEmpty(filePath))
        {
            FilePath = filePath;
        }
    }
}
