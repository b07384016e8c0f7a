/*
 * Binds the add-tag dialog to its view model while active: the save command, the tag name text
 * with its validation, and the dialog result.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AddGitTagView.xaml
    /// </summary>
    public partial class AddGitTagView : ReactiveWindow<AddGitTagViewModel>
    {
        public AddGitTagView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton));
                // This uses the overload keyed by property name to attach TagName validation to
                // NameField, whereas the branch view uses the expression form.
                d(this.BindValidation(ViewModel, v=>v.NameField, nameof(ViewModel.TagName)));

                d(this.Bind(ViewModel, vm => vm.TagName, v => v.NameField.Text));

                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
        
    }
}
