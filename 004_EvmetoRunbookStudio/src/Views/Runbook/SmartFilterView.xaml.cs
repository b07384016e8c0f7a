/*
 * Shows one smart filter as an expander headed by its name, with pickers for field, operation and
 * data source type, and a host for the data source designer. ViewModel is a dependency property
 * kept in step with DataContext both ways. The Delete key raises the view model's Delete command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Reactive;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for SmartFilterView.xaml
/// </summary>
public partial class SmartFilterView : IViewFor<SmartFilterViewModel>
{
    // Using a DependencyProperty as the backing store for ViewModel.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(SmartFilterViewModel), typeof(SmartFilterView));

    // ReSharper disable once RedundantExtendsListEntry
    object? IViewFor.ViewModel
    {
        get => ViewModel;
        // The cast throws for a non-null object that is not a SmartFilterViewModel, while null
        // passes through.
        set => ViewModel = (SmartFilterViewModel?)value;
    }

    public SmartFilterViewModel? ViewModel
    {
        get => (SmartFilterViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    public SmartFilterView()
    {
        InitializeComponent();
        DataContextChanged += (s, e) => { ViewModel = e.NewValue as SmartFilterViewModel; };

        this.WhenActivated(d => {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            // The bindings are created on activation and disposed on deactivation, so they never
            // outlive the view.
            d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.Expander.Header));
            d(this.OneWayBind(ViewModel, vm => vm.Filters, x => x.FilterField.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.SelectedFilter, v => v.FilterField.SelectedItem));
            d(this.OneWayBind(ViewModel, vm => vm.Operations, v => v.FilterOperationField.ItemsSource));
            // SelectedValue rather than SelectedItem is bound, so the value the ComboBox takes
            // from the item through SelectedValuePath is stored, not the item itself.
            d(this.Bind(ViewModel, vm => vm.SelectedOperation, v => v.FilterOperationField.SelectedValue));
            d(this.OneWayBind(ViewModel, vm => vm.DataSourceDesigner, v => v.DataSourceDesigner.Content));
            d(this.OneWayBind(ViewModel, vm => vm.DataSources, v => v.DataSourceField.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.DataSourceType, v => v.DataSourceField.SelectedValue));
            d(this.Bind(ViewModel, vm => vm.IsExpanded, v => v.Expander.IsExpanded));
        });
    }

    /// <summary>
    /// Only the Delete key acts, and e.Handled is left unset, so the event keeps routing.
    /// </summary>
    private void LayoutRoot_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Delete)
        {
            // Observable.Return emits one Unit, so InvokeCommand runs Delete once, and only when
            // the command can execute.
            Observable.Return(Unit.Default).InvokeCommand(ViewModel, x => x.Delete);
        }
    }
}
