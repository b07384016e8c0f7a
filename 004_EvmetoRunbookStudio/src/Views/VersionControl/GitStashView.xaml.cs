/*
 * Displays one stash entry. Once activated, the view copies its view model into DataContext and
 * shows the stash message in NameText. It also wires the apply, pop and drop menu items to the
 * matching view model commands, and every binding is released through the cleanup disposable when
 * the view deactivates.
 */
#nullable enable
using System.Reactive.Disposables.Fluent;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class GitStashView : ReactiveUserControl<GitStashViewModel>
    {
        public GitStashView()
        {
            InitializeComponent();
            this.WhenActivated(cleanup =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanup);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.Message,
                        v => v.NameText.Text)
                    .DisposeWith(cleanup);

                // Binding a command to a WPF menu item also lets the command's CanExecute enable
                // or disable that item.
                this.BindCommand(ViewModel, vm => vm.Apply, v => v.ApplyMenuItem).DisposeWith(cleanup);
                this.BindCommand(ViewModel, vm => vm.Pop, v => v.PopMenuItem).DisposeWith(cleanup);
                this.BindCommand(ViewModel, vm => vm.Drop, v => v.DropMenuItem).DisposeWith(cleanup);
            });
        }
    }
}
