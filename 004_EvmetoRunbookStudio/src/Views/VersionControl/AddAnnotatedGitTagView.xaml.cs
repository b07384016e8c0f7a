/*
 * Code-behind for a dialog that adds an annotated tag. While it is active, it mirrors the view
 * model into DataContext and wires the save command to its button. It also shows validation on the
 * name and message fields, binds both texts two-way and binds DialogResult with the view model.
 */
using System.Windows.Controls;

using ReactiveUI;

using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for AddAnnotatedGitTagView.xaml
    /// </summary>
    public partial class AddAnnotatedGitTagView
    {
        public AddAnnotatedGitTagView()
        {
            InitializeComponent();

            // Each binding is handed to d, so it is disposed when the view deactivates.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext));

                d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton));

                // Validation is keyed by property name through nameof, so renaming TagName or
                // Message keeps these bindings in step.
                d(this.BindValidation(ViewModel, v => v.NameField, nameof(ViewModel.TagName)));
                d(this.BindValidation(ViewModel, v => v.MessageField, nameof(ViewModel.Message)));
                d(this.BindValidation(ViewModel, v => v.NameField, nameof(ViewModel.TagName)));

                d(this.Bind(ViewModel, vm => vm.TagName, v => v.NameField.Text));
                d(this.Bind(ViewModel, vm => vm.Message, v => v.MessageField.Text));

                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }
    }
}
