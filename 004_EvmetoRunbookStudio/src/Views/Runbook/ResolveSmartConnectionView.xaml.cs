using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Lets the user pick an existing connection for an activity whose connection is missing.
/// </summary>
public partial class ResolveSmartConnectionView
{
    public ResolveSmartConnectionView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.OneWayBind(ViewModel, vm => vm.SmartConnections, v => v.SmartConnections.DataSource));
            d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.SmartConnections.ActiveDataItem));
            d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));
            // Two-way so that setting DialogResult in the view model closes the dialog.
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
        });
    }
}
