/*
 * Code-behind for the dialog that adds or edits a Git remote. Its name and URL fields are bound
 * with validation, the OK button runs SaveAndClose, and DialogResult is bound to the view model so
 * that setting the result closes the window.
 */
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.Extensions;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

public partial class AddOrUpdateGitRemoteView : ReactiveWindow<AddOrUpdateGitRemoteViewModel>
{
    public AddOrUpdateGitRemoteView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            
            d(this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton));
            
            // A null Remote means a new remote, so the title reads New Git Remote; otherwise it
            // reads Edit Git Remote.
            d(this.OneWayBind(ViewModel, vm => vm.Remote, v => v.Title, x => x is null ? "New Git Remote" : "Edit Git Remote"));
            
            d(this.BindValidation(ViewModel!, v => v.NameField, "Name"));
            d(this.BindValidation(ViewModel!, v => v.UrlField, "Url"));
            
            d(this.Bind(ViewModel, vm => vm.Name, v => v.NameField.Text));
            d(this.Bind(ViewModel, vm => vm.Url, v => v.UrlField.Text));
            
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
        });
    }
}
