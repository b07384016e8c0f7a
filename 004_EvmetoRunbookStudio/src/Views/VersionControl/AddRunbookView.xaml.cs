/*
 * Code-behind for the dialog that creates a runbook. The user picks a type from RunbookTypes,
 * enters a file name and description and sets a comment option, all bound two-way to the view
 * model. The save button runs SaveAndClose.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

public partial class AddRunbookView : ReactiveWindow<AddRunbookViewModel>
{
    public AddRunbookView()
    {
        InitializeComponent();

        // Each binding is added to cleanUp, so it is disposed when the window deactivates.
        this.WhenActivated(cleanUp =>
        {
            this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton).DisposeWith(cleanUp);

            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.RunbookTypes, v => v.RunbookTypeListBox.ItemsSource).DisposeWith(cleanUp);
            
            // The checkbox label follows the chosen type: graphical types offer a README activity,
            // other types a header comment.
            this.OneWayBind(ViewModel, 
                    vm => vm.RunbookType, 
                    v => v.IncludeCommentCheckbox.Content,
                    x => x!.IsGraphical() ? "Include README activity?" : "Include header comment?")
                .DisposeWith(cleanUp);
            // Selecting a list entry writes RunbookType, which also relabels the checkbox above.
            this.Bind(ViewModel, vm => vm.RunbookType, v => v.RunbookTypeListBox.SelectedValue).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.FileName, v => v.FileNameTextBox.Text).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionTextBox.Text).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult).DisposeWith(cleanUp);
            
            this.Bind(ViewModel, vm => vm.IncludeComment, v => v.IncludeCommentCheckbox.IsChecked).DisposeWith(cleanUp);
        });
    }
}
