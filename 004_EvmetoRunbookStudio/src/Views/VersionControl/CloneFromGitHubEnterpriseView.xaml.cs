using System.Reactive.Disposables.Fluent;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class CloneFromGitHubEnterpriseView : ReactiveUserControl<CloneFromGitHubEnterpriseViewModel>
    {
        /// <summary>
        /// Clone page for GitHub Enterprise: the organization picked narrows the repositories
        /// offered.
        /// </summary>
        public CloneFromGitHubEnterpriseView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton).DisposeWith(cleanUp);

                // The names must match the validated property names, or errors never reach the
                // fields.
                this.BindValidation(ViewModel, v => v.DestinationField, "Destination").DisposeWith(cleanUp);
                this.BindValidation(ViewModel, v => v.OrganizationField, "Organization").DisposeWith(cleanUp);
                this.BindValidation(ViewModel, v => v.RepositoryField, "Repository").DisposeWith(cleanUp);

                // Each list is filled before its selection is bound, so the selection matches an
                // item from the list.
                this.OneWayBind(ViewModel, vm => vm.Organizations, v => v.OrganizationField.ItemsSource).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.Organization, v => v.OrganizationField.SelectedItem).DisposeWith(cleanUp);
                this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.RepositoryField.ItemsSource).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.Repository, v => v.RepositoryField.SelectedItem).DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text).DisposeWith(cleanUp);
                this.Bind(ViewModel, vm => vm.Destination, v => v.DestinationField.Text).DisposeWith(cleanUp);
            });
        }
    }
}
