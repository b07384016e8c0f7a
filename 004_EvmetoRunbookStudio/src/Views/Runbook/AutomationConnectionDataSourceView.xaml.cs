/*
 * Lets the user pick or type an automation connection name for a data source. The ConnectionName
 * control lists the view model's connections and binds its text both ways to the chosen name. The
 * typed ViewModel is a dependency property set from DataContext, and the untyped
 * IViewFor.ViewModel forwards to it.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class AutomationConnectionDataSourceView : IViewFor<AutomationConnectionDataSourceViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(AutomationConnectionDataSourceViewModel), typeof(AutomationConnectionDataSourceView));

    public AutomationConnectionDataSourceView()
    {
        InitializeComponent();

        // Uses `as`, so a DataContext of another type gives a null ViewModel instead of an
        // exception.
        DataContextChanged += (sender, e) => ViewModel = e.NewValue as AutomationConnectionDataSourceViewModel;

        this.WhenActivated(d =>
        {
            d(this.BindValidation(ViewModel, v => v.ConnectionName, nameof(ViewModel.ConnectionName)));

            d(this.OneWayBind(ViewModel, vm => vm.Connections, v => v.ConnectionName.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.ConnectionName, v => v.ConnectionName.Text));
        });
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        // A value of another type throws InvalidCastException here, unlike the DataContext
        // handler.
        set => ViewModel = (AutomationConnectionDataSourceViewModel?)value;
    }

    public AutomationConnectionDataSourceViewModel? ViewModel
    {
        get => (AutomationConnectionDataSourceViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
}
