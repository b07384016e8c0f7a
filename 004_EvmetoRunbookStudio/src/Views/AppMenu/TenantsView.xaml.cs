/*
 * Code-behind for the tenants window. On activation it binds the tenant list and its selection,
 * connects the five tenant commands to their buttons and the close command to CloseButton, and
 * binds DialogResult both ways. All of these bindings end when the window deactivates. A
 * double-click on the list runs the same Update command as the edit button.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Lists the registered tenants, with buttons to add, edit, delete, import and export them.
    /// </summary>
    public partial class TenantsView : ReactiveWindow<TenantsViewModel>
    {
        public TenantsView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Tenants, v => v.TenantsList.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.TenantsList.SelectedItem));

                d(this.BindCommand(ViewModel, vm => vm.Create, v => v.CreateButton));
                d(this.BindCommand(ViewModel, vm => vm.Update, v => v.UpdateButton));
                d(this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton));
                d(this.BindCommand(ViewModel, vm => vm.Import, v => v.ImportButton));
                d(this.BindCommand(ViewModel, vm => vm.Export, v => v.ExportButton));
                // Close is bound as the button's Command property instead of through BindCommand.
                d(this.OneWayBind(ViewModel, vm => vm.Close, v => v.CloseButton.Command));

                // Two-way, so a DialogResult set by the view model closes the window.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });
        }

        private void TenantsList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click before the view model is set does nothing.
            if (ViewModel is null)
            {
                return;
            }

            // A double-click edits the selected tenant; InvokeCommand checks CanExecute first.
            Observable.Return(Unit.Default).InvokeCommand(ViewModel, x => x.Update).Dispose();
        }
    }
}
