/*
 * Keeps the output path of an invocation activity and the path-and-type pair that Result exposes.
 * Result starts as the given path with type name "System.Object". Later edits to OutputPath reach
 * Result through a throttled binding that uses the same type name. The Browse command instead
 * takes both the path and the type name from the output path dialog.
 */
using System;
using System.Reactive.Linq;
using DynamicData.Kernel;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class InvocationActivityOutputViewModel : ReactiveObject, IInvocationActivityOutputPathViewModel
{
    private Optional<OutputPathInfo> _result;

    public InvocationActivityOutputViewModel(InvocationActivityType activityType, string path, IDialogService dialogService)
    {
        ArgumentNullException.ThrowIfNull(path);
        ArgumentNullException.ThrowIfNull(activityType);
        ArgumentNullException.ThrowIfNull(dialogService);

        Name = activityType.CommandName;
        OutputPath = path;
        _result = new OutputPathInfo(path, "System.Object");

        // Skip(1) drops the value set just above, so construction does not replace Result; a path
        // typed later, such as "out.txt", becomes Result ("out.txt", "System.Object").
        this.WhenAnyValue(x => x.OutputPath)
            .Skip(1)
            .ThrottleUserInput()
            .Where(x => !_result.HasValue || _result.Value.Path != x)
            .Select(x => Optional<OutputPathInfo>.Create(new OutputPathInfo(x, "System.Object")))
            .BindTo(this, x => x.Result);

        Browse = ReactiveCommand.Create(() =>
        {
            Optional<OutputPathInfo> outputPathInfo = dialogService.ShowOutputPathDialog(activityType);
            // A cancelled dialog gives no value, and OutputPath and Result both stay as they were.
            if (!outputPathInfo.HasValue)
            {
                return;
            }

            // Result takes the browsed path and type name; the throttled binding skips a path
            // that already matches Result, so the browsed type name is kept.
            OutputPath = outputPathInfo.Value.Path;
            Result = outputPathInfo;
        });
    }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Browse { get; }

    public string Name { get; }

    public string OutputPath
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public Optional<OutputPathInfo> Result
    {
        get => _result;
        set => this.RaiseAndSetIfChanged(ref _result, value);
    }
}
