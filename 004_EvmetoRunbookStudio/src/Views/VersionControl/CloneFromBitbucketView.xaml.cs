/*
 * Wires a view for cloning from Bitbucket to its view model during activation, with the same
 * binding set as the Azure clone view. It binds a command for Browse, validation on the
 * destination and repository fields, two-way edits of both, and one-way display of the repository
 * list and full path.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Windows.Controls;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class CloneFromBitbucketView : ReactiveUserControl<CloneFromBitbucketViewModel>
    {
        public CloneFromBitbucketView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton)
                    .DisposeWith(cleanUp);

                this.BindValidation(ViewModel, v => v.DestinationField, "Destination")
                    .DisposeWith(cleanUp);

                this.BindValidation(ViewModel, v => v.RepositoryField, "Repository")
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Repositories, v => v.RepositoryField.ItemsSource)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text)
                    .DisposeWith(cleanUp);

                // The item list is bound above this two-way selection binding, so when the view
                // model's Repository is pushed to SelectedItem the control already holds the items
                // to select from.
                this.Bind(ViewModel, vm => vm.Repository, v => v.RepositoryField.SelectedItem)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.Destination, v => v.DestinationField.Text)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
