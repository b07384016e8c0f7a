using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Commit history of a branch; the details of the selected commit are shown below the list.
    /// </summary>
    public partial class GitHistoryView : ReactiveWindow<GitHistoryViewModel>
    {
        public GitHistoryView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // The details pane binds to CommitDetails through this DataContext.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.Branches, v => v.BranchField.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SelectedBranch, v => v.BranchField.SelectedItem));

                d(this.OneWayBind(ViewModel, vm => vm.Commits, v => v.CommitsList.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SelectedCommit, v => v.CommitsList.SelectedItem));

                d(this.OneWayBind(ViewModel, vm => vm.Close, v => v.CloseButton.Command));
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }

        /// <summary>
        /// A right click selects the commit under the mouse; the menu is rebuilt for it each time it
        /// opens.
        /// </summary>
        private void CommitContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            ViewModel?.SelectedCommit?.UpdateContextMenu(CommitContextMenu);
        }
    }
}
