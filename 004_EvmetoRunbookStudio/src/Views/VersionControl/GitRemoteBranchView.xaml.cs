/*
 * Shows a remote branch by name and asks the view model to fill the context menu every time it
 * opens. A double-click runs the view model's Checkout command.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows.Input;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

public partial class GitRemoteBranchView : ReactiveUserControl<GitRemoteBranchViewModel>
{
    public GitRemoteBranchView()
    {
        InitializeComponent();

        this.WhenActivated(
            cleanup =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanup);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text).DisposeWith(cleanup);
            }
        );
    }

    private void CustomMenu_OnOpening(object sender, OpeningEventArgs e)
    {
        // The menu is refreshed on each opening rather than once. Nothing happens while no view
        // model is attached.
        ViewModel?.UpdateContextMenu(CustomMenu);
    }

    private void GitRemoteBranchView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Emits a single Unit so that Checkout is invoked at most once, and only if it can
        // execute. The subscription is then disposed straight away.
        Observable.Return(System.Reactive.Unit.Default).InvokeCommand(ViewModel, x => x.Checkout).Dispose();
    }
}
