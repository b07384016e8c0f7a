/*
 * Binds a smart filter list to its view model. A DataContext change sets ViewModel, and on
 * activation ViewModel is copied back to DataContext. The same activation binds the five buttons
 * to commands, feeds the list from SmartFilters and keeps the selection two-way.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for SmartFilterListView.xaml
/// </summary>
public partial class SmartFilterListView
{
    public SmartFilterListView()
    {
        InitializeComponent();

        // A DataContext of any other type sets ViewModel to null.
        DataContextChanged += (_, e) => { ViewModel = e.NewValue as SmartFilterListViewModel; };

        this.WhenActivated(d => {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.BindCommand(ViewModel, vm => vm.Add, v => v.AddButton));
            d(this.BindCommand(ViewModel, vm => vm.Remove, v => v.RemoveButton));
            d(this.BindCommand(ViewModel, vm => vm.RemoveAll, v => v.RemoveAllButton));
            d(this.BindCommand(ViewModel, vm => vm.CollapseAll, v => v.CollapseAllButton));
            d(this.BindCommand(ViewModel, vm => vm.ExpandAll, v => v.ExpandAllButton));
            d(this.OneWayBind(ViewModel, vm => vm.SmartFilters, v => v.Filters.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.Filters.SelectedItem));
        });
    }
}
