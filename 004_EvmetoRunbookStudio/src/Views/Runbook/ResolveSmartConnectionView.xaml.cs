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
            d(this.OneWayBind(ViewModel, vm => vm.MissingConnectionName, v => v.MissingConnection.Text));
            d(this.BindCommand(ViewModel, vm => vm.NewConnection, v => v.NewButton));
            d(this.BindCommand(ViewModel, vm => vm.EditConnection, v => v.EditButton));
            d(this.BindCommand(ViewModel, vm => vm.Import, v => v.ImportButton));
            d(this.Bind(ViewModel, vm => vm.UpdateAllActivities, v => v.UpdateAllActivities.IsChecked));
            d(this.OneWayBind(ViewModel, vm => vm.SaveAndClose, v => v.OkButton.Command));
            // Two-way so that setting DialogResult in the view model closes the dialog.
            d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
        });
    }
}
