/*
 * Shows the recent Git repositories list or, when the count is zero, a browse panel whose button
 * runs the Browse command.
 */
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for GitRepositoryListView.xaml
    /// </summary>
    public partial class GitRepositoryListView : ReactiveUserControl<GitRepositoryListViewModel>
    {
        public GitRepositoryListView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => this.ViewModel = e.NewValue as GitRepositoryListViewModel;

            // These bindings are made in the constructor rather than inside WhenActivated. The
            // returned disposables are discarded, so the bindings last as long as the control.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
            this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton);

            // The two panels are switched by RepositoryCount. At 0 only BrowsePanel shows; at 3
            // only RecentListPanel shows.
            this.OneWayBind(ViewModel, vm => vm.RepositoryCount,
                v => v.BrowsePanel.Visibility,
                x => x == 0 ? Visibility.Visible : Visibility.Collapsed);
            this.OneWayBind(ViewModel, vm => vm.RepositoryCount,
                v => v.RecentListPanel.Visibility,
                x => x == 0 ? Visibility.Collapsed : Visibility.Visible);

            this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.ProjectList.ItemsSource);
        }
    }
}
