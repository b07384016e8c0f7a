/*
 * Base class for dialog view models. Its Close command runs OnClose, which by default sets
 * DialogResult to true and raises a change notification. Subclasses override OnClose to do other
 * work or to set a different result.
 */
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System.Windows.Input;
using System.IO;

namespace Evmeto.RunbookStudio.ViewModels;

public abstract class DialogWindowBase : ViewModelBase, IDialogViewModel
{
    private bool? _dialogResult;

    protected DialogWindowBase(IMessageService messageService)
    : base(messageService)
    {
        Close = ReactiveCommand.Create(OnClose);
    }

    public ICommand Close { get; }

    [NotValidated]
    public bool? DialogResult
    {
        get => _dialogResult;
        set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
    }

    protected virtual void OnClose()
    {
        DialogResult = true;
    }
}
