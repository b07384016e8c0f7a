/*
 * Lists the branches. Apart from keeping DataContext on the view model, it shows the number of
 * children next to the list heading.
 */
using System.Reactive.Disposables.Fluent;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    using Evmeto.RunbookStudio.ViewModels.VersionControl;

    public partial class GitBranchesView : ReactiveUserControl<GitBranchesViewModel>
    {
        public GitBranchesView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // The count is wrapped in parentheses, so a ChildCount of 4 displays as "(4)".
                this.OneWayBind(ViewModel,
                        vm => vm.ChildCount,
                        v => v.BranchCount.Text,
                        x => $"({x})")
                    .DisposeWith(cleanUp);
            });
        }
    }
}
