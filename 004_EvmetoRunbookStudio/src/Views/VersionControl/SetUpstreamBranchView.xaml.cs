using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Dialog that picks the remote and remote branch a local branch tracks.
    /// </summary>
    public partial class SetUpstreamBranchView : ReactiveWindow<SetUpstreamBranchViewModel>
    {
        public SetUpstreamBranchView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                // ItemsSource first, so the chosen remote is already among the items.
                d(this.OneWayBind(ViewModel, vm => vm.Remotes, v => v.RemoteField.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.Remote, v => v.RemoteField.SelectedItem));
                d(this.BindValidation(ViewModel, vm => vm.Remote, v => v.RemoteField));

                d(this.Bind(ViewModel, vm => vm.BranchName, v => v.BranchNameField.Text));
                d(this.BindValidation(ViewModel, vm => vm.BranchName, v => v.BranchNameField));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
