/*
 * Backs a dialog that imports tenants from a JSON file, with an Overwrite flag passed through to
 * the tenant service. Browse fills FilePath from an open-file dialog. The base class's save flow
 * validates through DoValidate and then imports through DoSave. Exceptions thrown inside Browse
 * are passed to the inherited ShowError rather than left unobserved on the command.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public sealed class ImportTenantsViewModel : SaveDialogWindowBase
{
    private static readonly ImportTenantsValidator Validator = new ();
    private readonly IDialogService _dialogService;
    private readonly ITenantService _tenantService;
    private string _filePath = string.Empty;
    private bool _overwrite;

    public ImportTenantsViewModel(IDialogService dialogService, IMessageService messageService, ITenantService tenantService)
        : base(messageService)
    {
        _dialogService = EnsureThat.Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
        _tenantService = EnsureThat.Ensure.Any.IsNotNull(tenantService, nameof(tenantService));

        Browse = ReactiveCommand.Create(OnBrowse);
        // Without a subscriber, ReactiveUI rethrows command exceptions through its default
        // exception handler; this subscription sends them to ShowError instead.
        Browse.ThrownExceptions.Subscribe(ShowError);
    }

    public ReactiveCommand<Unit, Unit> Browse { get; }

    public string FilePath
    {
        get => _filePath;
        set => this.RaiseAndSetIfChanged(ref _filePath, value);
    }

    public bool Overwrite
    {
        get => _overwrite;
        set => this.RaiseAndSetIfChanged(ref _overwrite, value);
    }

    protected override async Task DoSave()
    {
        await _tenantService.ImportAsync(FilePath, Overwrite);
    }

    protected override async Task<FluentValidation.Results.ValidationResult> DoValidate()
    {
        return await Validator.ValidateAsync(this);
    }

    private void OnBrowse()
    {
        var filePath = _dialogService.ShowOpenFileDialog(filter: "JSON Files (*.json)|*.json|All Files (*.*)|*.*")
            .FirstOrDefault();

        // FirstOrDefault gives null when the dialog returns no paths, and FilePath then stays as
        // it was.
        if (filePath != null)
        {
            FilePath = filePath;
        }
    }
}
