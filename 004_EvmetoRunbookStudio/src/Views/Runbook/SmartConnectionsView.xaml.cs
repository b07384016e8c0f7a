/*
 * Dialog window for managing smart connections. Its buttons run the view model's add, update,
 * delete, copy, export, import and close commands. A grid shows the connections and tracks the
 * selected row, and a check box toggles active-only filtering. Double-clicking the grid or
 * pressing Enter edits the selected item, and Delete removes it. These gestures go through the
 * same commands as the buttons, so the commands' can-execute rules still apply.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

using ReactiveUI;

using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for SmartConnectionsView.xaml
/// </summary>
public abstract class SmartConnectionsViewBase : ReactiveWindow<SmartConnectionsViewModel>
{ }

public partial class SmartConnectionsView
{
    public SmartConnectionsView()
    {
        InitializeComponent();

        this.WhenActivated(
            disposables =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Add,
                        view => view.AddButton).DisposeWith(disposables);

                // Update, Delete and Copy take the current SelectedItem as their parameter, so
                // they act on whichever row the grid's ActiveDataItem binding last reported.
                this.BindCommand(ViewModel, vm => vm.Update, view => view.UpdateButton,
                        vm => vm.SelectedItem).DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Delete, view => view.DeleteButton,
                        vm => vm.SelectedItem).DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Copy, view => view.CopyButton,
                        vm => vm.SelectedItem).DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Export, view => view.ExportButton)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Import, view => view.ImportButton)
                    .DisposeWith(disposables);

                this.Bind(ViewModel,
                        vm => vm.ShowActiveOnly,
                        v => v.ShowActiveOnly.IsChecked)
                    .DisposeWith(disposables);

                this.BindCommand(ViewModel, vm => vm.Close, v => v.OkButton)
                    .DisposeWith(disposables);


                // Two-way so the view model can end the dialog by setting DialogResult, which
                // closes a window shown modally.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.SmartConnections, v => v.SmartConnections.DataSource)
                    .DisposeWith(disposables);

                this.Bind(ViewModel, vm => vm.SelectedItem, v => v.SmartConnections.ActiveDataItem)
                    .DisposeWith(disposables);
            });
    }

    /// <summary>
    /// Wraps the selected item in a one-value observable so InvokeCommand passes it as the Update
    /// parameter.
    /// </summary>
    private void SmartConnections_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    
    => Observable.Return(ViewModel?.SelectedItem).InvokeCommand(ViewModel, vm => vm.Update);

    private void SmartConnections_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter and Delete are marked handled; every other key continues to the grid's normal
        // handling.
        switch (e.Key)
        {
            case Key.Enter:
                Observable.Return(ViewModel?.SelectedItem).InvokeCommand(ViewModel, vm => vm.Update);
                e.Handled = true;
                break;

            case Key.Delete:
                Observable.Return(ViewModel?.SelectedItem).InvokeCommand(ViewModel, vm => vm.Delete);
                e.Handled = true;
                break;
        }
    }
}
