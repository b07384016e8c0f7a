/*
 * Dialog that lists the output types declared by an invocation activity type and lets the user
 * pick one. The output type view models are built once in the constructor, exposed through
 * OutputTypes and disposed with the dialog. Validation fails until an item is selected, and saving
 * turns the selection into an OutputPathInfo held in Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using DynamicData.Kernel;
using EnsureThat;
using FluentValidation;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class OutputTypeBrowserViewModel : SaveDialogWindowBase, IDialogViewModel<OutputPathInfo>
{
    private readonly List<OutputTypeViewModel> _outputTypes;
    private readonly InvocationActivityType _activityType;
    private readonly IDiscoveryService _discoveryService;
    private readonly IDisposable _cleanUp;
    private OutputTypeViewModel? _selectedItem;

    private static readonly Validator MyValidator = new();

    /// <summary>
    /// Value stays None until a save with a selected item, so a caller reading it after the dialog
    /// is cancelled gets no result.
    /// </summary>
    public Optional<OutputPathInfo> Value { get; private set; } = Optional<OutputPathInfo>.None;

    public OutputTypeBrowserViewModel(InvocationActivityType activityType, IDiscoveryService discoveryService, IMessageService messageService)
        : base(messageService)
    {
        ApplicationStatus.IsBusy();

        _activityType = Ensure.Any.IsNotNull(activityType, null);
        _discoveryService = Ensure.Any.IsNotNull(discoveryService, null);

        // The list runs the lazy query once; enumerating SelectOutputTypes again would build new
        // view models that the CompositeDisposable does not hold.
        _outputTypes = new List<OutputTypeViewModel>(SelectOutputTypes());
        _cleanUp = new CompositeDisposable(_outputTypes);
    }

    public IEnumerable<OutputTypeViewModel> OutputTypes => _outputTypes;

    public OutputTypeViewModel? SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }

    protected override Task DoSave()
    {
        if (SelectedItem is null)
        {
            return Task.FromResult<bool?>(null);
        }

        var outputPath = new OutputPathInfo(SelectedItem.OutputPath, SelectedItem.TypeName);
        Value = Optional<OutputPathInfo>.Create(outputPath);
        return Task.CompletedTask;
    }

    protected override async Task<FluentValidation.Results.ValidationResult> DoValidate()
    {
        return await MyValidator.ValidateAsync(this);
    }

    private IEnumerable<OutputTypeViewModel> SelectOutputTypes()
    {
        return _activityType
            .OutputTypes
            .Where(typeName => !string.IsNullOrEmpty(typeName))
            .Select(typeName =>
            {
                BasicTypeInfo typeInfo = _discoveryService.GetTypeInformation(typeName);
                return new OutputTypeViewModel("Output", typeInfo, _discoveryService);
            });
    }

    private sealed class Validator : AbstractValidator<OutputTypeBrowserViewModel>
    {
        public Validator()
        {
            // NotEmpty fails on a null reference, so this message appears while nothing is
            // selected.
            RuleFor(x => x.SelectedItem)
                .NotEmpty()
                .WithMessage("You must select an output type.");
        }
    }
}
