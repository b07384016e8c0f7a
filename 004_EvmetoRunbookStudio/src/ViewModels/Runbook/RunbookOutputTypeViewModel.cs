/*
 * Wraps one runbook output so its type name can be edited, removed, or deleted after confirmation.
 * Edits to TypeName are throttled and then written to the model, and each write marks the runbook
 * as changed.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using Splat;
using RunbookOutput = Evmeto.RunbookStudio.Shared.Models.RunbookOutput;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class RunbookOutputTypeViewModel : ReactiveObject, IRunbookOutputTypeViewModel, IEnableLogger
{
    private readonly IMessageService _messageService;
    private bool _isSelected;

    public RunbookOutputTypeViewModel(IGraphicalRunbookViewModel runbook, RunbookOutput model, IMessageService messageService)
    {
        Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
        Model = Ensure.Any.IsNotNull(model, nameof(model));
        _messageService = Ensure.Any.IsNotNull(messageService, nameof(messageService));

        // Seeding the property here produces the initial emission that the Skip(1) below discards,
        // so constructing the view model does not mark the runbook as changed.
        TypeName = model.TypeName;

        Delete = ReactiveCommand.Create(OnDelete);

        // Update the model whenever the string value changes
        // Mark any containing runbook as changed
        this.WhenAnyValue(x => x.TypeName)
            .ThrottleUserInput()
            .Skip(1) // Skip the first value when the view model is initialised
            .Subscribe(x =>
            {
                model.TypeName = x;
                runbook.MarkChanged();
            });
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    public RunbookOutput Model { get; }
    public IGraphicalRunbookViewModel Runbook { get; }
    public string Id => Model.Id;
    /// <summary>
    /// Removes the model without asking; CleanupEmptyOrDuplicateOutputTypes uses this path.
    /// </summary>
    public void Remove()
    {
        Runbook.Remove(Model);
    }

    private string _typeName;
    public string TypeName
    {
        get => _typeName;
        set => this.RaiseAndSetIfChanged(ref _typeName, value);
    }

    public ReactiveCommand<Unit, Unit> Delete { get; }

    /// <summary>
    /// Removes the model only when the user answers Yes; any other answer leaves the runbook
    /// unchanged.
    /// </summary>
    private void OnDelete()
    {
        string message = $"Are you sure you want to delete the output type {Model}?";

        MessageBoxResult msgBoxResult = _messageService.ShowYesOrNo(message);

        if (MessageBoxResult.Yes == msgBoxResult)
        {
            Runbook.Remove(Model);
        }
    }
}
