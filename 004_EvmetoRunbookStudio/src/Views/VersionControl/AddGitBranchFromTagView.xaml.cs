/*
 * Code-behind for a dialog that adds a branch from a tag picked among the view model's local tags.
 * It validates the branch name and tag fields and binds the OK button to the save command.
 */
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AddGitBranchFromTagView.xaml
    /// </summary>
    public partial class AddGitBranchFromTagView
    {
        public AddGitBranchFromTagView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext));

                d(this.BindValidation(ViewModel, v => v.BranchNameField, nameof(ViewModel.BranchName)));
                d(this.BindValidation(ViewModel, v => v.TagField, nameof(ViewModel.SelectedTag)));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));

                // TagField only reads LocalTags, while its SelectedItem is bound two-way to
                // SelectedTag below.
                d(this.OneWayBind(ViewModel, vm => vm.LocalTags, v => v.TagField.ItemsSource));

                // DialogResult, the branch name and the selected tag are bound both ways, so edits
                // in either the view or the view model appear in the other.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
                d(this.Bind(ViewModel, vm => vm.BranchName, v => v.BranchNameField.Text));
                d(this.Bind(ViewModel, vm => vm.SelectedTag, v => v.TagField.SelectedItem));
            });
        }
    }
}
