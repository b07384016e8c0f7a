/*
 * Wires the add-branch dialog to its view model while the window is active: the list of branches,
 * the chosen source branch, the new branch name with validation, the OK command and the dialog
 * result.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.Models.Team;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AddGitBranchView.xaml
    /// </summary>
    public partial class AddGitBranchView : ReactiveWindow<AddGitBranchViewModel>
    {
        public AddGitBranchView()
        {
            InitializeComponent();

            // Each binding goes to d, so it is disposed when the window deactivates rather than
            // outliving the dialog.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Branches, v => v.BranchesField.ItemsSource));
                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));

                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));

                d(this.Bind(ViewModel, vm => vm.BranchName, v => v.BranchNameField.Text));
                d(this.BindValidation(ViewModel, vm => vm.BranchName, v => v.BranchNameField));

                // This comes after ItemsSource is bound, so the selected branch can match an item
                // already in the list.
                d(this.Bind(ViewModel, vm => vm.BranchFrom, v => v.BranchesField.SelectedItem));
                d(this.BindValidation(ViewModel, vm => vm.BranchFrom, v => v.BranchesField));
            });
        }
    }
}
