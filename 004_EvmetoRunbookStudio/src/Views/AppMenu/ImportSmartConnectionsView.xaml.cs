/*
 * Connects the import dialog window to its view model on activation, binding the file path,
 * password and duplicate-handling choice both ways along with the dialog result. It also shows
 * password validation and hooks the browse and OK buttons to commands, and each binding is
 * released on deactivation.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    public partial class ImportSmartConnectionsView : ReactiveWindow<ImportSmartConnectionsViewModel>
    {
        public ImportSmartConnectionsView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.Bind(ViewModel!,
                    vm => vm.FilePath,
                    x => x.FilePathBox.Text));

                d(this.Bind(ViewModel!,
                    vm => vm.Password,
                    v => v.PasswordBox.Password));

                // Whatever item the user picks in the box is written back into DuplicateBehavior,
                // and changes in the view model select the matching item.
                d(this.Bind(ViewModel!,
                    vm => vm.DuplicateBehavior,
                    v => v.DuplicateBehaviorBox.SelectedItem));

                d(this.Bind(ViewModel!,
                    vm => vm.DialogResult,
                    v => v.DialogResult));

                // This validation is found by the literal name "Password", so the string must
                // match the view model's rule name.
                d(this.BindValidation(ViewModel!, v => v.PasswordBox, "Password"));

                d(this.BindCommand(
                    ViewModel!,
                    vm => vm.BrowseFilePath,
                View => View.BrowseButton));

                d(this.BindCommand(
                    ViewModel!,
                    vm => vm.SaveAndClose,
                View => View.OkButton));
            });
        }
    }
}
