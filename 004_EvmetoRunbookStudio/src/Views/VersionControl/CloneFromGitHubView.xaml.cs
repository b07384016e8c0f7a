/*
 * Wires the GitHub clone page to its view model while the view is active. DataContext follows the
 * view model, the browse button runs Browse, validation errors go to the destination and
 * repository fields, and the repository list, chosen repository, destination text and displayed
 * full path are bound. Every binding is disposed with cleanUp when the view deactivates.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class CloneFromGitHubView : ReactiveUserControl<CloneFromGitHubViewModel>
    {
        /// <summary>
        /// Clone page for GitHub: a destination folder and one of the signed-in user's repositories.
        /// </summary>
        public CloneFromGitHubView()
        {
            InitializeComponent();
            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton).DisposeWith(cleanUp);
                // These strings name the view model's validated properties, so renaming
                // Destination or Repository there means changing them here too.
                this.BindValidation(ViewModel, v => v.DestinationField, "Destination").DisposeWith(cleanUp);
                this.BindValidation(ViewModel, v => v.RepositoryField, "Repository").DisposeWith(cleanUp);
                #pragma warning disable SA1114 // Parameter list should follow on one line
                this.OneWayBind(
                    ViewModel,
                    vm => vm.Repositories,
                    v => v.RepositoryField.ItemsSource)
                        .DisposeWith(cleanUp);
                this.OneWayBind(
                    ViewModel,
                    vm => vm.FullPath,
                    v => v.FullPathText.Text)
                        .DisposeWith(cleanUp);
                // Bound after the repository list has its ItemsSource, so the selected repository
                // is already among the items.
                this.Bind(
                    ViewModel,
                    vm => vm.Repository,
                    v => v.RepositoryField.SelectedItem)
                        .DisposeWith(cleanUp);
                this.Bind(
                    ViewModel,
                    vm => vm.Destination,
                    v => v.DestinationField.Text)
                        .DisposeWith(cleanUp);
                #pragma warning restore SA1114 // Parameter list should follow on one line
            });
        }
    }
}
