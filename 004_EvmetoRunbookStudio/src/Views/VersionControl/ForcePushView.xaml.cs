/*
 * A window that shows the current branch and the branch it tracks, and offers Pull and ForcePush
 * buttons bound to the view model's commands. DialogResult is bound both ways, so the view model
 * can set it. On a window shown with ShowDialog, setting DialogResult closes the window. The
 * bindings are created each time the window is activated.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for ForcePushView.xaml
    /// </summary>
    public partial class ForcePushView : ReactiveWindow<ForcePushViewModel>
    {
        public ForcePushView()
        {
            InitializeComponent();

            this.WhenActivated((CompositeDisposable cleanUp) =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel,
                        vm => vm.BranchName,
                        v => v.BranchName.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel,
                        vm => vm.TrackedBranch,
                        v => v.TrackedBranchName.Text)
                    .DisposeWith(cleanUp);

                // BindCommand runs the command on a click and also enables or disables the button
                // as the command's CanExecute changes.
                this.BindCommand(ViewModel,
                        vm => vm.Pull,
                        v => v.PullButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel,
                        vm => vm.ForcePush,
                        v => v.ForcePushButton)
                    .DisposeWith(cleanUp);

                this.Bind(
                        ViewModel,
                        vm => vm.DialogResult,
                        v => v.DialogResult);
            });
        }
    }
}
