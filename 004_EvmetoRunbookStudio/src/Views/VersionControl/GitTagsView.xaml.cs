/*
 * Header for a list of tags: on activation it sets DataContext from the view model and shows the
 * view model's ChildCount in TagsCount, and both bindings are disposed on deactivation.
 */
#nullable enable
using System.Reactive.Disposables.Fluent;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class GitTagsView : ReactiveUserControl<GitTagsViewModel>
    {
        public GitTagsView()
        {
            InitializeComponent();
            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // The converter wraps the count in parentheses, so a ChildCount of 5 shows as
                // "(5)".
                this.OneWayBind(
                        ViewModel,
                        vm => vm.ChildCount,
                        v => v.TagsCount.Text, x => $"({x})")
                    .DisposeWith(cleanUp);
            });
        }
    }
}
