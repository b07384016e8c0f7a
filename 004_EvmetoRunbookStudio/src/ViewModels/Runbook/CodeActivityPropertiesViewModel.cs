/*
 * Exposes a code activity's output type name for editing, starting from the activity's value and
 * pushing throttled changes back to it until disposed.
 */
using System;
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public sealed class CodeActivityPropertiesViewModel : ActivityPropertiesViewModel
{
    private readonly IDisposable _cleanUp;

    public CodeActivityPropertiesViewModel(ICodeActivityViewModel activity, IMessageService messageService) : base(activity, messageService)
    {
        OutputTypeName = activity.OutputTypeName;

        // No Skip is applied here, so the initial value copied from the activity also passes
        // through the binding.
        _cleanUp = this
            .WhenAnyValue(x => x.OutputTypeName)
            .ThrottleUserInput()
            .BindTo(activity, x => x.OutputTypeName);
    }

    public string OutputTypeName
    {
        get; set => this.RaiseAndSetIfChanged(ref field, value);
    }

    protected override void Dispose(bool disposing)
    {
        _cleanUp.Dispose();
        base.Dispose(disposing);
    }
}
