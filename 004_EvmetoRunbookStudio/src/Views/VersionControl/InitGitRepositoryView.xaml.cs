/*
 * Dialog view for creating a Git repository. When activated, it binds the view model into
 * DataContext and hooks the browse and OK buttons to the Browse and SaveAndClose commands. It
 * attaches validation to the profile, repository name and path fields and keeps the form fields in
 * two-way sync with the view model. Each binding is handed to the activation callback d, so all of
 * them are disposed together on deactivation.
 */
#nullable enable
using System.Windows.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for InitGitRepositoryView.xaml
    /// </summary>
    public partial class InitGitRepositoryView
    {
        public InitGitRepositoryView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext));

                d(this.BindCommand(
                    ViewModel,
                    vm => vm.Browse,
                    v => v.BrowseButton));

                d(this.BindCommand(
                    ViewModel,
                    vm => vm.SaveAndClose,
                    v => v.OkButton));

                // Each field is paired with the view model property whose validation it reports.
                // The property is named with nameof, so renaming it keeps the pairing in step.
                d(this.BindValidation(ViewModel, v => v.ProfileField, nameof(InitGitRepositoryViewModel.Profile)));
                d(this.BindValidation(ViewModel, v => v.RepositoryNameField, nameof(InitGitRepositoryViewModel.RepositoryName)));
                d(this.BindValidation(ViewModel, v => v.PathField, nameof(InitGitRepositoryViewModel.Destination)));

                d(this.OneWayBind(ViewModel, vm => vm.Profiles, v => v.ProfileField.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.FullPath, v => v.FullPathText.Text));

                d(this.Bind(ViewModel, vm => vm.Destination, v => v.PathField.Text));
                d(this.Bind(ViewModel, vm => vm.RepositoryName, v => v.RepositoryNameField.Text));
                d(this.Bind(ViewModel, vm => vm.Profile, v => v.ProfileField.SelectedItem));
                d(this.Bind(ViewModel, vm => vm.IncludeGitIgnore, v => v.IncludeGitIgnoreCheckbox.IsChecked));
                d(this.Bind(ViewModel, vm => vm.IncludeReadme, v => v.IncludeReadmeCheckbox.IsChecked));
              
                // The binding is two-way, so a DialogResult set on either side is copied to the
                // other.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
