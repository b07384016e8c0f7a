/*
 * Shows one parameter as an expander whose header is the parameter name. Inside, the user picks a
 * data source and edits it in a designer whose content comes from the view model. ViewModel is a
 * dependency property, and the IViewFor interface members forward to it. After the first selection
 * change, picking a data source moves keyboard focus into the designer.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ParameterView : IViewFor<ParameterViewModel>
{
    /// <summary>
    /// Storing ViewModel as a dependency property lets XAML bind it, and WhenAnyValue can observe
    /// its changes.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(ParameterViewModel), typeof(ParameterView));

    public ParameterView()
    {
        InitializeComponent();
        DataContextChanged += (sender, e) => ViewModel = (ParameterViewModel)e.NewValue;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext));

            d(this.OneWayBind(ViewModel, vm => vm.DisplayName, v => v.Expander.Header));
            d(this.OneWayBind(ViewModel, vm => vm.DataSources, v => v.DataSources.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.DataSourceType, v => v.DataSources.SelectedItem));
            d(this.OneWayBind(ViewModel, vm => vm.Designer, v => v.Designer.Content));
            d(this.Bind(ViewModel, vm => vm.IsExpanded, v => v.Expander.IsExpanded));

            // Skip(1) ignores the first SelectionChanged after activation, so only later
            // data-source picks move focus to the designer.
            d(Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                    h => DataSources.SelectionChanged += h, h => DataSources.SelectionChanged -= h)
                .Skip(1)
                .Subscribe(_ =>
                {
                    Designer.Focus();
                }));
        });
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        // Casting accepts null but throws for any object that is not a ParameterViewModel.
        set => ViewModel = (ParameterViewModel)value;
    }

    public ParameterViewModel ViewModel
    {
        get => (ParameterViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
}
