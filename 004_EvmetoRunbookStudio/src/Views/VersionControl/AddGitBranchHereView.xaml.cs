/*
 * Code-behind for a branch dialog with a single name field. It validates and binds that name,
 * binds DialogResult and ties the OK button to the save command.
 */
using System.Reactive.Disposables.Fluent;

using ReactiveUI;

using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AddGitBranchHereView.xaml
    /// </summary>
    public partial class AddGitBranchHereView
    {
        public AddGitBranchHereView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // DisposeWith releases each binding when the view deactivates, so activating the
                // view again does not stack duplicate bindings.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.BindValidation(ViewModel, v => v.BranchNameField, nameof(ViewModel.BranchName)).DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.BranchName, v => v.BranchNameField.Text).DisposeWith(cleanUp);
            });
        }
    }
}
