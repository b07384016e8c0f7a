/*
 * Header for the list of remotes: shows how many remotes there are and wires the Add Remote menu
 * item to its command.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

public partial class GitRemotesView : ReactiveUserControl<GitRemotesViewModel>
{
    public GitRemotesView()
    {
        InitializeComponent();

        this.WhenActivated(
            cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(cleanUp);
                // The count is wrapped in parentheses, so a ChildCount of 3 is displayed as "(3)".
                this.OneWayBind(
                        ViewModel,
                        vm => vm.ChildCount,
                        v => v.RemotesCount.Text,
                        x => $"({x})")
                    .DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.AddRemote, v => v.AddRemoteMenuItem).DisposeWith(cleanUp);
            }
        );
    }
}
