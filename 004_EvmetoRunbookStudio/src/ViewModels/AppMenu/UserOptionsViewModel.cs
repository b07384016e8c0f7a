/*
 * Runs the options dialog over one IUserOptions model, shown as two option groups that share that
 * model. The Save command asks each group to save in list order and then closes the dialog with a
 * true result.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class UserOptionsViewModel : DialogWindowBase
{
    public UserOptionsViewModel(IUserOptions model, IMessageService messageService)
        : base(messageService)
    {
        UserOptions = model;

        // Both groups get the same UserOptions instance, so each saves into one shared model.
        OptionViewModels = new ObservableCollection<OptionsGroupViewModel>
        {
            new AzureOptionsViewModel(UserOptions),
            new AppearanceOptionsViewModel(UserOptions)
        };

        Save = ReactiveCommand.Create(() =>
        {
            foreach (OptionsGroupViewModel viewModel in OptionViewModels)
            {
                viewModel.Save();
            }

            // Set only after every group's Save has returned. An exception in any group leaves the
            // dialog result unset.
            DialogResult = true;
        });
    }

    public ObservableCollection<OptionsGroupViewModel> OptionViewModels { get; }

    public ReactiveCommand<Unit, Unit> Save { get; }

    public IUserOptions UserOptions { get; }
}
