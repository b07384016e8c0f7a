/*
 * Connects a repository-cloning view to its view model while the control is active. The Browse
 * button runs the view model's command, and the destination and repository fields show validation
 * and edit their values two-way. The repository list and the combined path display flow one way
 * from the view model. Every binding is disposed when the view deactivates.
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
    public partial class CloneFromAzureView : ReactiveUserControl<CloneFromAzureViewModel>
    {
        public CloneFromAzureView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                // Mirroring ViewModel into DataContext lets any XAML {Binding} expressions in the
                // markup resolve against the same view model.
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

                this.Bind(ViewModel, vm => vm.Repository, v => v.RepositoryField.SelectedItem)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.Destination, v => v.DestinationField.Text)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
