/*
 * Lists an activity output's properties in a selector and keeps the chosen property in sync with
 * the view model. The view model can arrive through DataContext or the ViewModel dependency
 * property. Each is copied into the other, so setting either one drives the bindings made on
 * activation.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for SmartActivityOutputView.xaml
/// </summary>
public partial class SmartActivityOutputView : IViewFor<SmartActivityOutputViewModel>
{
    public SmartActivityOutputView()
    {
        InitializeComponent();

        // The "as" cast means a DataContext of any other type sets ViewModel to null rather than
        // throwing.
        DataContextChanged += (sender, e) =>
            ViewModel = e.NewValue as SmartActivityOutputViewModel;

        this.WhenActivated(d =>
        {
            // Mirrors ViewModel back into DataContext so plain XAML bindings resolve against the
            // same object.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Properties, v => v.SelectedProperty.ItemsSource)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.SelectedProperty, v => v.SelectedProperty.SelectedItem)
                .DisposeWith(d);
        });
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        // Unlike the DataContext path, this direct cast throws for a non-null value of another
        // type.
        set => ViewModel = (SmartActivityOutputViewModel?)value;
    }

    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(SmartActivityOutputViewModel), typeof(SmartActivityOutputView));
    public SmartActivityOutputViewModel? ViewModel
    {
        get => (SmartActivityOutputViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
}
