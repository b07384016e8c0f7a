/*
 * Connects a repository-clone form to its view model. Each time the control is activated it binds
 * the browse command, field validation, the repository list and selection, the destination text
 * and the read-only full path. Every binding is registered with cleanUp, so all of them are
 * disposed when the view deactivates and rebuilt on the next activation.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class CloneFromGitLabOnPremView : ReactiveUserControl<CloneFromGitLabOnPremViewModel>
    {
        public CloneFromGitLabOnPremView()
        {
            InitializeComponent();
            this.WhenActivated(cleanUp =>
            {
                // Copies ViewModel into DataContext, so XAML bindings use the same object as these
                // code-behind bindings, even after ViewModel is replaced.
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton).DisposeWith(cleanUp);
                // The property name is passed as a plain string, so renaming the view-model
                // property will not update it here.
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
                // This two-way binding comes after the ItemsSource binding, so the list is filled
                // before Repository is pushed in as the selected item.
                this.Bind(
                    ViewModel,
                    vm => vm.Repository,
                    v => v.RepositoryField.SelectedItem)
                        .DisposeWith(cleanUp);
                // Two-way: typed text updates Destination, and view-model changes show in the
                // field, while FullPath is only displayed.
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
