/*
 * Shows a stash header whose count text is the view model's ChildCount in parentheses. The
 * bindings are made on activation and disposed through cleanUp on deactivation.
 */
using System.Reactive.Disposables.Fluent;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitStashesView.xaml
    /// </summary>
    public partial class GitStashesView : ReactiveUserControl<GitStashesViewModel>
    {
        public GitStashesView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // This only pushes ViewModel into DataContext. No DataContextChanged handler here
                // copies DataContext back.
                this.WhenAnyValue(
                        x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // A ChildCount of 4 becomes "(4)".
                this.OneWayBind(
                        ViewModel,
                        vm => vm.ChildCount,
                        v => v.StashCount.Text,
                        x => $"({x})"
                    )
                    .DisposeWith(cleanUp);
            });
        }
    }
}
