/*
 * Shows one branch row: its name, a check mark when IsHead is true, and ahead and behind markers
 * with count tooltips. A double-click runs Checkout. Opening the context menu lets the view model
 * fill CustomMenu. Bindings are created on activation and disposed with the cleanup handle.
 */
using System.Reactive;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// This gives the XAML a non-generic base type to declare, while still carrying the view model
    /// type.
    /// </summary>
    public abstract class GitBranchViewBase : ReactiveUserControl<GitBranchViewModel>
    {
    }

    public partial class GitBranchView : GitBranchViewBase
    {
        public GitBranchView()
        {
            InitializeComponent();

            this.WhenActivated(cleanup =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanup);

                this.OneWayBind(ViewModel,
                        vm => vm.Name,
                        v => v.NameText.Text)
                    .DisposeWith(cleanup);

                // The check mark is collapsed rather than hidden when false, so it takes up no
                // space.
                this.OneWayBind(ViewModel,
                        vm => vm.IsHead,
                        v => v.CheckMarkSymbol.Visibility,
                        x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(cleanup);

                // Each marker appears only for a positive count. An AheadBy of 0 collapses the
                // marker, while 3 shows it.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.AheadBy,
                        v => v.AheadByText.Visibility,
                        x => x > 0
                            ? Visibility.Visible
                            : Visibility.Collapsed)
                    .DisposeWith(cleanup);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.BehindBy,
                        v => v.BehindByText.Visibility,
                        x => x > 0
                            ? Visibility.Visible
                            : Visibility.Collapsed)
                    .DisposeWith(cleanup);

                // The tooltips update even while a marker is collapsed. An AheadBy of 3 reads "3
                // ahead".
                this.OneWayBind(
                        ViewModel,
                        vm => vm.AheadBy,
                        v => v.AheadByText.ToolTip,
                        x => $"{x} ahead")
                    .DisposeWith(cleanup);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.BehindBy,
                        v => v.BehindByText.ToolTip,
                        x => $"{x} behind")
                    .DisposeWith(cleanup);
            });
        }

        /// <summary>
        /// InvokeCommand checks CanExecute before running Checkout, so a double-click on a branch
        /// that cannot be checked out does nothing.
        /// </summary>
        private void GitBranchView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Observable
                .Return(Unit.Default)
                .InvokeCommand(
                    ViewModel,
                    x => x.Checkout)
                .Dispose();
        }

        /// <summary>
        /// The view model rebuilds the menu contents on every opening, so the entries reflect the
        /// branch's current state. Nothing is rebuilt when there is no view model.
        /// </summary>
        private void XamContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            ViewModel?.UpdateContextMenu(CustomMenu);
        }
    }
}
