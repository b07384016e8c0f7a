/*
 * Shows generated code in a dialog. Every value of Splatting, including the initial one, marks the
 * view busy and starts asynchronous generation. The result is bound to Code on the main thread,
 * and IsBusy is then cleared. Copy puts Code on the clipboard and can run only when
 * SelectNotNullOrEmpty over Code lets a value through.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook;

public class CodeViewerViewModel : DialogWindowBase
{
    public CodeViewerViewModel(ICodeGenerator codeProvider, IFileService fileService, IMessageService messageService)
        : base(messageService)
    {
        Ensure.Any.IsNotNull(codeProvider);
        Ensure.Any.IsNotNull(fileService);

        this.WhenAnyValue(x => x.Splatting)
            .Do(_ => IsBusy = true)
            .SelectMany(x => codeProvider.GenerateCodeAsync(x))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Catch<string, Exception>(e =>
            {
                messageService.ShowError(e);
                DialogResult = false;
                return Observable.Return(string.Empty);
            })
            .Do(_ => IsBusy = false)
            .BindTo(this, x => x.Code);

        var codeAvailable = this
            .WhenAnyValue(x => x.Code)
            .SelectNotNullOrEmpty();

        Copy = ReactiveCommand.Create(() => fileService.CopyTextToClipboard(Code), codeAvailable);
    }

    public string Code
    {
        get; set => this.RaiseAndSetIfChanged(ref field, value);
    } = string.Empty;

    public bool IsBusy
    {
        get; set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public bool Splatting
    {
        get; set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public ReactiveCommand<Unit, Unit> Copy { get; }
}
