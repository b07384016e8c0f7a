/*
 * Shows a group of Git repositories, with its Name as the header text and its Repositories as the
 * items of the list. The view model and DataContext are kept in step in both directions.
 */
using System.Reactive.Disposables.Fluent;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class GitRepositoryGroupView : ReactiveUserControl<GitRepositoryGroupViewModel>
    {
        public GitRepositoryGroupView()
        {
            InitializeComponent();

            // Any DataContext that is not a GitRepositoryGroupViewModel sets ViewModel to null.
            DataContextChanged += (s, e) => this.ViewModel = e.NewValue as GitRepositoryGroupViewModel;

            this.WhenActivated(disposables =>
            {
                // Pushes ViewModel into DataContext, so setting ViewModel in code also reaches the
                // XAML bindings.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.HeaderText.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.ProjectList.ItemsSource).DisposeWith(disposables);
            });
        }
    }
}
